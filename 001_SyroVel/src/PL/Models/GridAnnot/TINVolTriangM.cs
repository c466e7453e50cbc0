namespace SyroVel.PL.Models.GridAnnot
{
    /// <summary>A triangle whose Z values are differences between two surfaces, with its areas and
    /// its cut and fill volumes (the grid report's counterpart of Services.TINVolTriang).</summary>
    public class TINVolTriangM
    {
        public double Dx1 { get; set; }
        public double Dy1 { get; set; }
        public double DZ1 { get; set; }
        public int LP1 { get; set; }
        public double Dx2 { get; set; }
        public double Dy2 { get; set; }
        public double DZ2 { get; set; }
        public int LP2 { get; set; }
        public double DX3 { get; set; }
        public double DY3 { get; set; }
        public double DZ3 { get; set; }
        public int LP3 { get; set; }
        public double DArea { get; set; }
        public double D3DArea { get; set; }
        public double DCutArea { get; set; }
        public double DFullArea { get; set; }
        public double DCutVol { get; set; }
        public double DFillVol { get; set; }
        public short IDeterminant { get; set; }
    }
}
