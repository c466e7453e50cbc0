using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices;

namespace SyroVel.Services
{
    /// <summary>
    /// Value type: assigning or passing it copies every field, so changing a copy leaves the stored
    /// triangle unchanged.
    /// </summary>
    public struct TINVolTriang // Triangle from triangular decomposition of digital terrain model (DTM)
    {
        /// <summary>
        /// Vertex #1 includes P1, a double, while the other two point fields are ints.
        /// </summary>
        public double x1, y1, Z1, P1; // triangle vertex #1
        public double x2, y2, Z2; // triangle vertex # 2
        public double X3, Y3, Z3; // triangle vertex #3
        public double Area; // Triangle's horizontal surface area
        public double ThreeDArea; // Triangle's 3D surface area
        public double CutArea; // Triangle's 2D surface area below reference surface
        public double FullArea; // Triangles full 2D surface area
        public double CutVol; // Volume below reference surface
        public double FillVol; // Volume above reference surface
        public int P2; // Point #2
        public int P3; // Point #3
        /// <summary>
        /// Held as a short, so only values within Int16 range fit.
        /// </summary>
        public short Determinant; // Determinant of triangle derived from vertice's coordinates
    }
}
