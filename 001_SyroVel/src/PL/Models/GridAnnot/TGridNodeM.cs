using Autodesk.AutoCAD.Geometry;

namespace SyroVel.PL.Models.GridAnnot
{
    /// <summary>One grid node (cell corner): row and column, position, and the design (top),
    /// existing (bottom) elevations and their difference; -999 marks a missing value.</summary>
    public class TGridNodeM
    {
        public bool BExist { get; set; }
        public int LRow { get; set; }
        public string CRow { get; set; } = "";
        public int LCol { get; set; }
        public double DX { get; set; }
        public double DY { get; set; }
        public Point3d Po { get; set; }
        public double DTopz { get; set; } = -999.0;
        public double DBotZ { get; set; } = -999.0;
        public double DDiff { get; set; } = -999.0;
    }
}
