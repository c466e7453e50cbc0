// Stand-in for AutoCAD's tool palettes (Autodesk.AutoCAD.Windows.ToolPalette): not the real API. The
// manager keeps catalogs in memory: a custom tool type (identified by its Guid attribute) makes a stock
// tool catalog and a catalog of palettes; palettes hold command tools. Nothing is shown.
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    public partial class ImageInfo
    {
        public string ResourceFile { get; set; }
        public System.Drawing.Size Size { get; set; }
    }

    public partial class CatalogItem
    {
        private readonly List<CatalogItem> children = new List<CatalogItem>();

        public string Name { get; set; } = "";
        public Guid ID { get; set; } = Guid.NewGuid();
        public string Description { get; set; } = "";
        public CatalogItem Parent { get; private set; }
        public int ChildCount => children.Count;

        public CatalogItem GetChild(int index) => children[index];
        public void AddChild(CatalogItem item) { item.Parent = this; children.Add(item); }
        public void DeleteAllChildren() => children.Clear();
    }

    public partial class Package : CatalogItem { }
    public partial class Catalog : Package { }
    public partial class Palette : Package { }

    public partial class Tool : CatalogItem
    {
        public string Command { get; set; }
        public List<ImageInfo> ImageList { get; } = new List<ImageInfo>();
        public string HelpFile { get; private set; }
        public string HelpCommand { get; private set; }
        public string HelpData { get; private set; }

        public void SetHelpInfo(string helpFile, string helpCommand, string helpData)
        {
            HelpFile = helpFile; HelpCommand = helpCommand; HelpData = helpData;
        }
    }

    public partial class CatalogItemCollection : List<CatalogItem>
    {
        /// <summary>The item with this id, or null.</summary>
        public CatalogItem Find(Guid id) => this.FirstOrDefault(c => c.ID == id);
    }

    public partial class ToolPaletteManager
    {
        public static ToolPaletteManager Manager { get; } = new ToolPaletteManager();

        public CatalogItemCollection Catalogs { get; } = new CatalogItemCollection();
        public CatalogItemCollection StockToolCatalogs { get; } = new CatalogItemCollection();
        public bool CatalogsLoaded { get; private set; }

        public void LoadCatalogs() => CatalogsLoaded = true;
        public void UnloadCatalogs() => CatalogsLoaded = false;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolAttribute : Attribute
    {
        public ToolAttribute(string name, string bitmapResource) { Name = name; BitmapResource = bitmapResource; }
        public string Name { get; }
        public string BitmapResource { get; }
    }

    /// <summary>The base of a custom tool type; its Guid attribute names its stock tool catalog.</summary>
    public abstract partial class CustomToolBase
    {
        private Guid Id => new Guid(((GuidAttribute)Attribute.GetCustomAttribute(GetType(), typeof(GuidAttribute))).Value);

        /// <summary>Registers the tool type's stock catalog and makes a catalog (a tool category) of the given name.</summary>
        public Catalog CreateStockTool(string catalogName)
        {
            var manager = ToolPaletteManager.Manager;
            if (manager.StockToolCatalogs.Find(Id) == null) manager.StockToolCatalogs.Add(new Catalog { ID = Id, Name = GetType().Name });
            var catalog = new Catalog { Name = catalogName };
            manager.Catalogs.Add(catalog);
            return catalog;
        }

        public Palette CreatePalette(Catalog catalog, string paletteName)
        {
            var palette = new Palette { Name = paletteName };
            catalog.AddChild(palette);
            return palette;
        }

        /// <summary>A tool on the palette that runs a command string.</summary>
        public Tool CreateCommandTool(Package palette, string toolName, ImageInfo image, string command)
        {
            var tool = new Tool { Name = toolName, Command = command };
            if (image != null) tool.ImageList.Add(image);
            palette.AddChild(tool);
            return tool;
        }
    }
}
