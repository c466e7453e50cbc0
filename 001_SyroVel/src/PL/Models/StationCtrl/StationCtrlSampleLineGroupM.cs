/*
 * Bindable model of one sample line group, identified by name. It is used as a filter item and
 * nested in an alignment's group list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.StationCtrl
{
    public class StationCtrlSampleLineGroupM : BaseM, IFilterItem
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        public StationCtrlSampleLineGroupM()
        {
            
        }

        public StationCtrlSampleLineGroupM(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// Returns the bare name, so any display that falls back to ToString shows the group name.
        /// It returns null for an instance made with the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
