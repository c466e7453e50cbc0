namespace SyroVel.C3DData.Commands
{
    /// <summary>A command class: AutoCAD runs its Execute through the [CommandMethod] on it.</summary>
    public interface IC3DCMD
    {
        void Execute();
    }

    /// <summary>The command classes of the TCAD_ lineage.</summary>
    public interface IC3DCmd
    {
        void Execute();
    }
}
