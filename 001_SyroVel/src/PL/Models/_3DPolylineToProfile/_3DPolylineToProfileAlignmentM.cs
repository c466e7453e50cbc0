/*
 * A named alignment entry for the 3D polyline to profile tool that can be used wherever
 * IFilterItem is expected. The alias makes Path mean the WPF shape type, not System.IO.Path.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace SyroVel.PL.Models._3DPolylineToProfile
{
    public class _3DPolylineToProfileAlignmentM : BaseM, IFilterItem
    {
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public _3DPolylineToProfileAlignmentM()
        {
        }

        public _3DPolylineToProfileAlignmentM(string alignmentName)
        {
        }
    }
}
