// Stand-in for the AutoCAD ribbon (Autodesk.Windows, Autodesk.AutoCAD.Ribbon): not the real UI,
// just tabs with their state. stubs/AcadHost creates the ribbon with the tabs it is given.
namespace Autodesk.Windows
{
    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string AutomationName { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsActive { get; set; }
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    using Autodesk.Windows;

    public class RibbonPaletteSet
    {
        public RibbonControl RibbonControl { get; } = new RibbonControl();
    }

    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; private set; }

        public static event EventHandler RibbonPaletteSetCreated;

        /// <summary>Called by the host once it has built the ribbon.</summary>
        public static RibbonPaletteSet CreateRibbonPaletteSet(IEnumerable<RibbonTab> tabs)
        {
            RibbonPaletteSet = new RibbonPaletteSet();
            RibbonPaletteSet.RibbonControl.Tabs.AddRange(tabs);
            RibbonPaletteSetCreated?.Invoke(null, EventArgs.Empty);
            return RibbonPaletteSet;
        }
    }
}
