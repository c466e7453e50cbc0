namespace SyroVel.Services
{
    /// <summary>
    /// What the TIN volume report draws: triangles and point numbers, their layers, whether earlier
    /// objects are erased and the layers prefixed with the volume name, and the text heights
    /// (TH triangle numbers, PH point numbers).
    /// </summary>
    public struct TINVolRepParameters
    {
        public bool DrawTriang;
        public bool DrawPoints;
        public string TriLayer;
        public string PoLayer;
        public bool PreErase;
        public bool Prefix;
        public string VolName;
        public double TH;
        public double PH;
    }
}
