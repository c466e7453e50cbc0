/*
 * Holds the chosen alignment and the polyline strings for the 3D polyline to profile tool. A
 * static GetDefaults takes the matching collections model as its input.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using SyroVel.Core.MVVM;
using SyroVel.Utils;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace SyroVel.PL.Models._3DPolylineToProfile
{
    public class _3DPolylineToProfileSettingsM : BaseM
    {
        private _3DPolylineToProfileAlignmentM _selectedAlignment;

        /// <summary>
        /// A separate field from PolylinesColl on the collections model; the two share contents
        /// only if the same collection instance is assigned to both.
        /// </summary>
        private ObservableCollection<string> _polylinesColl;

        public _3DPolylineToProfileAlignmentM SelectedAlignment
        {
            get
            {
                return _selectedAlignment;
            }
            set
            {
                _selectedAlignment = value;
            }
        }

        public ObservableCollection<string> PolylinesColl
        {
            get
            {
                return _polylinesColl;
            }
            set
            {
                _polylinesColl = value;
            }
        }

        public static _3DPolylineToProfileSettingsM GetDefaults(_3DPolylineToProfileCollectionsM _3DPolylineToProfileColls)
        {
            return null;
        }

        public _3DPolylineToProfileSettingsM()
        {
        }
    }
}
