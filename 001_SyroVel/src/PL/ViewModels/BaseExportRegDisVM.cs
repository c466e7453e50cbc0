/*
 * Defines the pages of an export options wizard. The first is an abstract page base holding a
 * settings model and a parent ExportRegDisVM, both given at construction. The second is a concrete
 * "Options" page. At construction the Options page fills the settings' REG and DIS option
 * collections. It then exposes two master toggles, and each toggle pushes its value into every
 * item of the matching collection. IsValid reports whether a page's input is complete; for the
 * Options page that means at least one item in either collection is checked.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.ExportRegDis;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Pages store their choices on the Settings object passed in rather than locally, so whoever
    /// else holds that object sees the same state.
    /// </summary>
    public abstract class BaseExportRegDisVM : BaseVM
    {
        private bool _isCurrentPage;
        private ExportRegDisSettingsM _settings;
        private ExportRegDisVM _exportRegDisVM;

        public abstract string DisplayName { get; }

        /// <summary>
        /// Each page decides what counts as complete; DefineExportRegDisVM returns true once any
        /// REG or DIS item is checked.
        /// </summary>
        internal abstract bool IsValid();

        public bool IsCurrentPage
        {
            get => _isCurrentPage;
            set
            {
                SetProperty(ref _isCurrentPage, value);
                OnPropertyChanged(nameof(IsCurrentPage));
            }
        }

        public ExportRegDisSettingsM Settings
        {
            get => _settings;
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        public ExportRegDisVM ExportRegDisVM
        {
            get => _exportRegDisVM;
            set
            {
                SetProperty(ref _exportRegDisVM, value);
                OnPropertyChanged(nameof(ExportRegDisVM));
            }
        }

        public BaseExportRegDisVM(ExportRegDisVM vm, ExportRegDisSettingsM m)
        {
            this.ExportRegDisVM = vm;
            this.Settings = m;
        }
    }

    public class DefineExportRegDisVM : BaseExportRegDisVM
    {
        #region PRIVATE_PROPERTIES
        
        private bool _isExportREG;
        private bool _isExportDIS;

        #endregion PRIVATE_PROPERTIES

        #region PUBLIC_PROPERTIES

        private string _note1 = "Use selected hull combos to export data and prepare to check Gaps/Overlaps.";

        public string Note1
        {
            get => _note1;
            set
            {
                SetProperty(ref _note1, value);
                OnPropertyChanged(nameof(Note1));
            }
        }

        public bool IsExportREG
        {
            get => _isExportREG;
            set
            {
                // The equality guard stops a redundant set from re-notifying and from re-applying
                // the value to every REG item, so items a user toggled one by one keep their
                // state.
                if (_isExportREG != value)
                {
                    _isExportREG = value;

                    Notify(nameof(IsExportREG));

                    // Cascades the new value to all items in AvailableRegColl, so this setter
                    // needs that collection to exist; the constructor creates it before assigning
                    // IsExportREG.
                    HandleIsREG(value);
                }
            }
        }

        public bool isExportDIS
        {
            get => _isExportDIS;
            set
            {
                if (_isExportDIS != value)
                {
                    _isExportDIS = value;

                    Notify(nameof(isExportDIS));

                    // Same cascade as IsExportREG, over AvailableDisColl.
                    HandleIsDIS(value);
                }
            }
        }

        #endregion PUBLIC_PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// The option lists must be put on Settings before IsExportREG is assigned, because its
        /// setter walks AvailableRegColl.
        /// </summary>
        public DefineExportRegDisVM(ExportRegDisVM vm, ExportRegDisSettingsM m) : base(vm, m) 
        {
            //Init availables states
            List<OptListItemM> availableRegList = new List<OptListItemM>();
            availableRegList.Add(new OptListItemM("Block References", SD.BLOCKREF, true));
            availableRegList.Add(new OptListItemM("Points", SD.POINT3D, true));
            availableRegList.Add(new OptListItemM("COGO Points", SD.COGOPOINT, true));

            List<OptListItemM> availableDisList = new List<OptListItemM>();
            availableDisList.Add(new OptListItemM("3D Polylines", SD.POLYLINE3D, true));
            availableDisList.Add(new OptListItemM("2D Polylines", SD.POLYLINE2D, true));
            availableDisList.Add(new OptListItemM("Polylines", SD.POLYLINE, true));
            availableDisList.Add(new OptListItemM("Feature Lines", SD.FEATURELINE, true));

            //Create available REG, DIS collection
            Settings.AvailableRegColl = new ObservableCollection<OptListItemM>(availableRegList);
            Settings.AvailableDisColl = new ObservableCollection<OptListItemM>(availableDisList);

            //Init
            this.IsExportREG = true;
            // Sets the field directly, so no notification is raised and HandleIsDIS does not run;
            // the DIS items keep the state they were created with.
            this._isExportDIS = true;
        }

        #endregion CONSTRUCTORS

        #region PRIVATE_METHODS

        private void HandleIsREG(bool value)
        {
            foreach (var item in Settings.AvailableRegColl)
            {
                item.IsChecked = value;
            }
        }

        private void HandleIsDIS(bool value)
        {
            foreach (var item in Settings.AvailableDisColl)
            {
                item.IsChecked = value;
            }
        }

        #endregion PRIVATE_METHODS

        #region OVERRIDES

        public override string DisplayName => "Options";

        /// <summary>
        /// Checks the REG list first and returns on the first checked item; returns false when both
        /// lists are empty or nothing is checked. Example: every REG item unchecked and only
        /// Feature Lines checked gives true.
        /// </summary>
        internal override bool IsValid()
        {
            foreach (var item in Settings.AvailableRegColl)
            {
                if (item.IsChecked) return true;
            }

            foreach(var item in Settings.AvailableDisColl)
            {
                if(item.IsChecked) return true;
            }

            return false;
        }

        #endregion OVERRIDES

    }

}
