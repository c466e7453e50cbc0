// Stand-in for Autodesk.AutoCAD.Geometry: not the real API. 005 only imports the namespace; the
// geometry types themselves come with 001's part of the stand-in (Point3d is partial there too).
namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Point3d { }
}
