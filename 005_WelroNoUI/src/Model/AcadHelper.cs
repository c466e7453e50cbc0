/*
 * Static shortcuts to the active AutoCAD document, its editor and its database; each getter reads
 * MdiActiveDocument again on every call, so results follow whichever drawing is currently active.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace WelroNo.UI.Model
{
  public class AcadHelper
  {
    public static Editor acadEditor
    {
      get
      {
        return Application.DocumentManager.MdiActiveDocument.Editor;
      }
    }
    public static Database acadDatabase
    {
      get
      {
        return Application.DocumentManager.MdiActiveDocument.Database;
      }
    }

    public static Document acadMdiActiveDocument
    {
      get
      {
        return Application.DocumentManager.MdiActiveDocument;
      }
    }
  }
}
