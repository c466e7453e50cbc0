using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.Common
{
    /// <summary>
    /// Represents a surface model in the design project for use in earthwork calculations.
    /// A surface can be an existing terrain model, finished ground design, or subgrade design.
    /// Surfaces define the ground or terrain elevation used for cut and fill volume calculations.
    /// </summary>
    public class SurfaceM : BaseM, IFilterItem
    {
        string _name;

        /// <summary>
        /// The name is the only data held. Nothing here keeps two instances with the same name from
        /// coexisting.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(Name)); OnPropertyChanged(nameof(Name)); }
        }

        public SurfaceM()
        {

        }

        public SurfaceM(string surfaceMName)
        {
            // Any string is accepted, including null or an empty string.
            this.Name = surfaceMName;
        }
    }
}
