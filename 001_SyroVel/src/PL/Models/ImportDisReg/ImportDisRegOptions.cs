namespace SyroVel.PL.Models.ImportDisReg
{
    /// <summary>
    /// What each run of equal codes of a DIS file becomes in the drawing.
    /// </summary>
    public enum ImportDisFileOption
    {
        ImportAs3DPolyline,
        ImportAs2DPolyline,
        ImportAsFeatureLine,
        ImportAsAutoCADPointObjects,
        ImportAsCivil3DPointObjects
    }

    /// <summary>
    /// What the points of a REG file become in the drawing.
    /// </summary>
    public enum ImportRegFileOption
    {
        ImportAsAutoCADPointObjects,
        ImportAsCivil3DPointObjects
    }
}
