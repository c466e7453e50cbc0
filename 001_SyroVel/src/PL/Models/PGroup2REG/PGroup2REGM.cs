using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.Services;
using SyroVel.Utils;
using System.Collections.ObjectModel;
using System.IO;

namespace SyroVel.PL.Models.PGroup2REGM
{
    /// <summary>
    /// Settings of the point groups to REG export: the groups to write, the output file, whether
    /// points at Z = 0 are left out, and the number formats of X/Y and of Z.
    /// </summary>
    public class PGroup2REGM : BaseM
    {
        private ObservableCollection<PointsGroupM> _pointsGroups = new();
        public ObservableCollection<PointsGroupM> PointsGroups
        {
            get => _pointsGroups;
            set
            {
                SetProperty(ref _pointsGroups, value);
                OnPropertyChanged(nameof(PointsGroups));
            }
        }

        private string _regFilePath = "";
        public string RegFilePath
        {
            get => _regFilePath;
            set
            {
                SetProperty(ref _regFilePath, value);
                OnPropertyChanged(nameof(RegFilePath));
            }
        }

        private bool _isZ0;
        public bool IsZ0
        {
            get => _isZ0;
            set
            {
                SetProperty(ref _isZ0, value);
                OnPropertyChanged(nameof(IsZ0));
            }
        }

        /// <summary>
        /// .NET number formats, for example "0.000".
        /// </summary>
        private string _selectedXYPrecision = "0.000";
        public string SelectedXYPrecision
        {
            get => _selectedXYPrecision;
            set
            {
                SetProperty(ref _selectedXYPrecision, value);
                OnPropertyChanged(nameof(SelectedXYPrecision));
            }
        }

        private string _selectedZPrecision = "0.000";
        public string SelectedZPrecision
        {
            get => _selectedZPrecision;
            set
            {
                SetProperty(ref _selectedZPrecision, value);
                OnPropertyChanged(nameof(SelectedZPrecision));
            }
        }

        /// <summary>
        /// The output file defaults to Points.reg in the application data folder.
        /// </summary>
        public static PGroup2REGM GetDefaults()
        {
            return new PGroup2REGM
            {
                RegFilePath = Path.Combine(PathUtils.GetAppDataFolder(), "Points.reg"),
                IsZ0 = true,
            };
        }

        /// <summary>
        /// The point groups of the current drawing, none ticked; the other settings are the
        /// given ones.
        /// </summary>
        public static PGroup2REGM GetCurrentPGroup2REGData(PGroup2REGM m)
        {
            var groups = new ObservableCollection<PointsGroupM>();
            Transaction t = App.GetService<IC3DDataAccess>().StartTransaction(out bool own);
            foreach (ObjectId id in CivilApplication.ActiveDocument.PointGroups)
                groups.Add(new PointsGroupM { Title = ((PointGroup)t.GetObject(id, OpenMode.ForRead)).Name });
            if (own) { t.Commit(); t.Dispose(); }

            return new PGroup2REGM
            {
                PointsGroups = groups,
                RegFilePath = m.RegFilePath,
                IsZ0 = m.IsZ0,
                SelectedXYPrecision = m.SelectedXYPrecision,
                SelectedZPrecision = m.SelectedZPrecision,
            };
        }
    }

    /// <summary>
    /// A point group of the drawing, by name, ticked to be written.
    /// </summary>
    public class PointsGroupM : BaseM
    {
        private string _title = "";
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
