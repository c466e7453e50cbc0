namespace SyroVel.PL.Models.GridAnnot
{
    /// <summary>Parameters handed with a triangle to GetItemVolumes (the grid report's counterpart
    /// of Services.TINVolRepParameters); the volumes depend on the triangle alone.</summary>
    public class TINVolRepParametersM
    {
    }
}
