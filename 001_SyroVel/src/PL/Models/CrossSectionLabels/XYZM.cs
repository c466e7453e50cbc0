/*
 * Represents a world point together with its section offset; CreatemXYZ checks a candidate point
 * against a list and drops it when it is a near duplicate.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CrossSectionLabels;

public class XYZM : BaseM {

    #region [Statements]
    // constants
    private const string comparisonConditionNotNeededMsg = "{0},{1},{2}) => some offset?! => {3}"; // for DEBUG
    /// <summary>
    /// Duplicate tolerance on the offset, which is compared against the section point's Y.
    /// </summary>
    private const double dx = 0.15; // 15 cm
    private const double dz = 0.01; // 1cm
    #endregion


    #region [Properties]
    private double _X;
    public double X {
        get { return _X; }
        set { _X = value; }
    }


    private double _Y;
    public double Y {
        get { return _Y; }
        set { _Y = value; }
    }


    private double _Z;
    public double Z {
        get { return _Z; }
        set { _Z = value; }
    }


    private double _Offset;
    public double Offset {
        get { return _Offset; }
        set { _Offset = value; }
    }

    #endregion


    #region [Ctor]
    public XYZM(double x, double y, double z) {
        this.X = x;
        this.Y = y;
        this.Z = z;
    }
    #endregion


    #region [Methods]
    /// <summary>
    /// Returns null when any point in the list lies within dx of SecPoint.Y in offset and within dz
    /// of WorldPoint.Z. Otherwise it returns a new point at WorldPoint with Offset taken from
    /// SecPoint.Y. For example, an entry with Offset 2.00 and Z 100.000 rejects SecPoint.Y 2.10
    /// with Z 100.005, but accepts SecPoint.Y 2.20, since 0.20 is not below 0.15. The list is left
    /// unchanged, so callers must check for null and add returned points themselves.
    /// </summary>
    public static XYZM CreatemXYZ(Autodesk.AutoCAD.Geometry.Point3d WorldPoint, Autodesk.AutoCAD.Geometry.Point3d SecPoint, List<XYZM> points) {
        bool shouldAdd = true;
        XYZM point = null;
        foreach(XYZM entry in points) {
            if(Math.Abs(entry.Offset - SecPoint.Y) < dx && Math.Abs(entry.Z - WorldPoint.Z) < dz) {
                shouldAdd = false;
            }
        }
        if(points.Count == 0 | shouldAdd) {
            point = new XYZM(WorldPoint.X, WorldPoint.Y, WorldPoint.Z) {
                Offset = SecPoint.Y
            };
        }
        return point;
    }

    public override string ToString() {
        return string.Format("X: {0}, Y: {1}, Z: {2}, Offset: {3}", X, Y, Z, Offset);
    }

    #endregion
}
