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
        /// Vertex #1 includes lP1, a double, while the other two point fields are ints.
        /// </summary>
        public double dx1, dy1, dZ1, lP1; // triangle vertex #1
        public double dx2, dy2, dZ2; // triangle vertex # 2
        public double dX3, dY3, dZ3; // triangle vertex #3
        public double dArea; // Triangle's horizontal surface area
        public double d3DArea; // Triangle's 3D surface area
        public double dCutArea; // Triangle's 2D surface area below reference surface
        public double dFullArea; // Triangles full 2D surface area
        public double dCutVol; // Volume below reference surface
        public double dFillVol; // Volume above reference surface
        public int lP2; // Point #2
        public int lP3; // Point #3
        /// <summary>
        /// Held as a short, so only values within Int16 range fit.
        /// </summary>
        public short iDeterminant; // Determinant of triangle derived from vertice's coordinates
    }
}
