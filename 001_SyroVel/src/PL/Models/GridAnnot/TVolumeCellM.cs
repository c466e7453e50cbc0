using Autodesk.AutoCAD.Geometry;

namespace SyroVel.PL.Models.GridAnnot
{
    /// <summary>One grid cell: whether it lies on the surface, its row (CRow the letter, LRow the
    /// number) and column, its centre and its cut and fill volumes.</summary>
    public class TVolumeCellM
    {
        public bool BExist { get; set; }
        public int LRow { get; set; }
        public string CRow { get; set; } = "";
        public int LCol { get; set; }
        public double Dx { get; set; }
        public Point3d Po { get; set; }
        public double DCut { get; set; }
        public double DFill { get; set; }
    }
}
