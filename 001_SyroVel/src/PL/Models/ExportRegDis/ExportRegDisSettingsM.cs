using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.ExportRegDis
{
    /// <summary>
    /// Settings of the Reg/Dis export wizard: the element types to export (ticked options), the
    /// elements found in the drawing, the output files and the number precision.
    /// </summary>
    public class ExportRegDisSettingsM : BaseM
    {
        private bool _isCreateReg = true;
        public bool IsCreateReg
        {
            get => _isCreateReg;
            set
            {
                SetProperty(ref _isCreateReg, value);
                OnPropertyChanged(nameof(IsCreateReg));
            }
        }

        private bool _isCreateDis = true;
        public bool IsCreateDis
        {
            get => _isCreateDis;
            set
            {
                SetProperty(ref _isCreateDis, value);
                OnPropertyChanged(nameof(IsCreateDis));
            }
        }

        /// <summary>
        /// Leaves out the elements whose lowest elevation is zero or below.
        /// </summary>
        private bool _isIgnoreZ;
        public bool IsIgnoreZ
        {
            get => _isIgnoreZ;
            set
            {
                SetProperty(ref _isIgnoreZ, value);
                OnPropertyChanged(nameof(IsIgnoreZ));
            }
        }

        /// <summary>
        /// The decimals as zeros, written after "0." in the number format: "000" gives 12.346.
        /// </summary>
        private string _precisionSelected = "000";
        public string PrecisionSelected
        {
            get => _precisionSelected;
            set
            {
                SetProperty(ref _precisionSelected, value);
                OnPropertyChanged(nameof(PrecisionSelected));
            }
        }

        private string _pathToReg = "";
        public string PathToReg
        {
            get => _pathToReg;
            set
            {
                SetProperty(ref _pathToReg, value);
                OnPropertyChanged(nameof(PathToReg));
            }
        }

        private string _pathToDis = "";
        public string PathToDis
        {
            get => _pathToDis;
            set
            {
                SetProperty(ref _pathToDis, value);
                OnPropertyChanged(nameof(PathToDis));
            }
        }

        private ObservableCollection<SelectedElementItemM> _elementsColl = new();
        public ObservableCollection<SelectedElementItemM> ElementsColl
        {
            get => _elementsColl;
            set
            {
                SetProperty(ref _elementsColl, value);
                OnPropertyChanged(nameof(ElementsColl));
            }
        }

        private ObservableCollection<OptListItemM> _availableRegColl = new();
        public ObservableCollection<OptListItemM> AvailableRegColl
        {
            get => _availableRegColl;
            set
            {
                SetProperty(ref _availableRegColl, value);
                OnPropertyChanged(nameof(AvailableRegColl));
            }
        }

        private ObservableCollection<OptListItemM> _availableDisColl = new();
        public ObservableCollection<OptListItemM> AvailableDisColl
        {
            get => _availableDisColl;
            set
            {
                SetProperty(ref _availableDisColl, value);
                OnPropertyChanged(nameof(AvailableDisColl));
            }
        }

        /// <summary>
        /// Whether the option with this key is ticked in either list; an unknown key is not.
        /// </summary>
        public bool IsOptChecked(string key)
        {
            return AvailableRegColl.Concat(AvailableDisColl).Any(o => o.Key == key && o.IsChecked);
        }
    }
}
