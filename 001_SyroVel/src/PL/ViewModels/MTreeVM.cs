using SyroVel.Services;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// An item of <see cref="Controls.MTreeView"/>: the entity type picks the tree's context menu.
    /// </summary>
    public class MTreeVM
    {
        public C3DEntityType C3DEntityType { get; set; }
    }
}
