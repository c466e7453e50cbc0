using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace WelroNo.UI.View
{
  /// <summary>
  /// The start: DWGEXPLORER opens the DWG explorer palette, made once per session.
  /// </summary>
  public class DwgExplorerCommands
  {
    static PaletteSet paletteSet = null;

    [CommandMethod("DWGEXPLORER")]
    public static void ShowDwgExplorer()
    {
      if (paletteSet == null)
      {
        paletteSet = new PaletteSet("DWG Explorer");
        paletteSet.Add("DWG Explorer", new ElementHost { Child = new DwgExplorerDialog(), Dock = DockStyle.Fill });
      }
      paletteSet.Visible = true;
    }
  }
}
