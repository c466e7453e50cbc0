/*
 * Holds the choices offered by the 3D polyline to profile tool: an ObservableCollection of
 * alignment models and one of polyline strings.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace SyroVel.PL.Models._3DPolylineToProfile;

public class _3DPolylineToProfileCollectionsM : BaseM
{
    /// <summary>
    /// Both collections have plain setters, so assigning a new collection replaces the instance
    /// instead of raising per-item change events on the old one.
    /// </summary>
    private ObservableCollection<_3DPolylineToProfileAlignmentM> _alignmentColl;

    private ObservableCollection<string> _polylinesColl;

    public ObservableCollection<_3DPolylineToProfileAlignmentM> AlignmentColl
    {
        get
        {
            return _alignmentColl;
        }
        set
        {
            _alignmentColl = value;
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

    public _3DPolylineToProfileCollectionsM()
    {
    }
}
