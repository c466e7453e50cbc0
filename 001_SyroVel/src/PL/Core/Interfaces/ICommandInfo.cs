/*
 * Declares what a command dialog exposes: its title text and window size.
 */
namespace SyroVel.PL.Core.Interfaces {
    public interface ICommandInfo {
        string GetDialogTitle();
        double Width { get; }
        double Height { get; }
    }
}
