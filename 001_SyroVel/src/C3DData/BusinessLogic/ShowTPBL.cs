#region NameSpaces

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows.ToolPalette;
using SyroVel.PL.Models.TP;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

#endregion NameSpaces

namespace SyroVel.C3DData.BusinessLogic
{
    public class ShowTPBL : IDisposable
    {
        #region Fields and Variables
        private readonly Editor _editor;

        /// <summary>  
        /// Tool PErsonalized for this aplication */
        /// </summary>
        private IsrDemoTool _myTools;

        /// <summary>  
        /// TP Settings for the Path
        /// </summary>  
        private readonly TPM _myTPSettings;


        /// <summary>
        /// AutoCAD Tool Palette Catalog Item
        /// </summary>
        private CatalogItem _cTool;

        /// <summary>
        /// AutoCAD Tool Palette Catalog Item
        /// </summary>
        private Palette _myPalette;

        /// <summary>
        /// Manages the Creatoin and Adding of Palette Tools
        /// </summary>
        private ToolPaletteManager _myPaletteManager;
        #endregion


        #region Constructors
        public ShowTPBL(TPM settings)
        {
            // An active document must exist when this object is constructed.
            _editor = Application.DocumentManager.MdiActiveDocument.Editor;
            _myTPSettings = settings;
            _myTools = new IsrDemoTool();
            _myPalette = null;
            _cTool = null;
        }

        #endregion

        #region Public Properties


        /// <summary>  
        /// The Path where the /bin of the assembly file is located  
        /// </summary>  
        public string AssemblyDirectory
        {
            get
            {
                // This returns the folder of the loaded assembly, with percent-escapes such as %20
                // turned back into spaces.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        #endregion

        /// <summary>  
        /// The logger to act on all messages  
        /// </summary>  
        private readonly ILogService _logger = App.GetService<ILogService>();


        /// <summary>
        /// Find the Palette
        /// </summary>
        /// <param name="pktPath"></param>
        /// <param name="subAssembliesFiles"></param>
        /// <returns></returns>
        public bool FindOrCreatePalette(out string pktPath, out string[] subAssembliesFiles)
        {
            try
            {
                // Load my palette.
                _myPaletteManager = ToolPaletteManager.Manager;
                // Catalogs are loaded before StockToolCatalogs and Catalogs are searched.
                _myPaletteManager.LoadCatalogs();

                // Get Path containing Files
                pktPath = Path.Combine(AppPath.AppDataC3DILDir, Constants.IL_TOOLS + "\\");

                // Make sure the Path Exist, otherwise return
                if (!Directory.Exists(pktPath))
                {
                    // A missing package folder is a normal outcome. It is logged as information
                    // and returns false with subAssembliesFiles null.
                    _logger.Inf(Constants.Messages.NO_SUBASSEMBLIES);
                    subAssembliesFiles = null;
                    return false;
                }

                // Get all the files (assuming they are in that format from the file
                // reading that was done when the plugin loaded)
                subAssembliesFiles = Directory.GetFiles(pktPath,
                                                        "*" + Constants.AUTOCAD_SUBASSEMBLY_FILE_EXTENSIONS);

                // re-use the catalog of the assembly
                GuidAttribute attrib =
                    (GuidAttribute)
                    typeof(IsrDemoTool).GetCustomAttributes(typeof(GuidAttribute), false)[0];
                // The lookup depends on the GuidAttribute on IsrDemoTool; indexing [0] throws if
                // the attribute is removed.
                Guid toolsGuid = new Guid(attrib.Value);

                // Validate the GUID to see if is new or if already there
                if (_myPaletteManager.StockToolCatalogs.Find(toolsGuid) != null)
                {
                    // Find the Palette.
                    foreach (CatalogItem catalogItem in _myPaletteManager.Catalogs)
                    {
                        // Check all the children
                        for (int i = 0; i < catalogItem.ChildCount; i++)
                        {
                            var child =
                                catalogItem.GetChild(i);

                            if (child != null)
                            {
                                // Names are compared trimmed and case-insensitively, so " Tools"
                                // and "tools" match. The first match wins.
                                if (!string.Equals(child.Name.Trim(), _myTPSettings.PalName.Trim(),
                                                    StringComparison.OrdinalIgnoreCase))
                                    continue;
                                // A child whose name matches but is not a Palette leaves
                                // _myPalette null. The search then continues in later catalogs,
                                // and the palette is recreated below.
                                _myPalette = child as Palette;
                                _cTool = child;
                                break;
                            }
                        }

                        // Stop at the first catalog that holds the palette, so _cTool is not
                        // overwritten by a later match.
                        if (_myPalette != null)
                        {
                            break;
                        }
                    }
                }

                // If it doesnt exist it menas the plugin was uninstalled via Windwos Controladn now we need to recreate it!
                if (_myPalette is null)
                {
                    Catalog cl = _myTools.CreateStockTool(_myTPSettings.CatName);

                    _myPalette = _myTools.CreatePalette(cl, _myTPSettings.PalName);
                    // Run this lookup only after the palette exists, so it can find the palette by
                    // name. If it returns null, DeletAndUpdateAssemblies does nothing.
                    _cTool = FindCatalogItem(toolsGuid);
                }

                return true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ee)
            {
                _logger.Err($"Failed to create tab.  " + ee.Message + "</color><br/>");
                _editor.WriteMessage("\nYou need to unload the plugin and reload it.");
                // Out parameters are assigned on every return path: an empty path and null files
                // on failure. Only AutoCAD runtime exceptions are caught here; any other exception
                // reaches the caller.
                pktPath = string.Empty;
                subAssembliesFiles = null;
                return false;
            }
        }

        /// <summary>
        /// Delete an Existing palette and Add/Update files to it.
        /// </summary>
        /// <param name="pktPath"></param>
        /// <param name="subAssembliesFiles"></param>
        public void DeletAndUpdateAssemblies(string pktPath, string[] subAssembliesFiles)
        {
            // Existing tools are deleted before packages are added, so a rerun does not duplicate
            // them. Without a catalog item, nothing changes.
            if (this._cTool != null)
            {
                // Delete if exists
                DeleteIfExists();
                // Add assemlbies to palette
                AssignAssemblyToPalette(subAssembliesFiles, pktPath);
            }
        }

        /// <summary>
        /// Delete current listing of tools for update.
        /// </summary>
        private void DeleteIfExists()
        {
            if (_cTool.ChildCount > 0)
            {
                _cTool.DeleteAllChildren();
            }
        }

        private CatalogItem FindCatalogItem(Guid toolsGuid)
        {
            // Validate the GUID if is existing
            if (_myPaletteManager!.StockToolCatalogs.Find(toolsGuid) != null)
            {
                // Find the Palette.
                foreach (CatalogItem catalogItem in _myPaletteManager.Catalogs)
                {
                    // Check all the children
                    for (int i = 0; i < catalogItem.ChildCount; i++)
                    {
                        var child =
                            catalogItem.GetChild(i);

                        if (child != null)
                        {
                            if (!string.Equals(child.Name.Trim(), _myTPSettings.PalName.Trim(),
                                                StringComparison.OrdinalIgnoreCase))
                                continue;
                            return child;
                        }

                    }
                }
            }

            return null;
        }

        /// <summary>  
        /// Private Method that Loads Catalog Items  
        /// </summary>  
        private void AssignAssemblyToPalette(string[] subAssembliesFiles, string pktPath)
        {
            // Search within all the files from AppData, to add them in a palette
            foreach (string subAssemblyFile in subAssembliesFiles)
            {
                Catalog cl = _myTools.CreateStockTool(subAssemblyFile);

                string searchCorridorProperties;
                string searchCorridorImageProperties = "Image.*.xml";

                // The new location of the Data Directory in case of the Path DLLs
                string dataDirectory = Path.Combine(pktPath, Path.GetFileNameWithoutExtension(subAssemblyFile)) ?? "";

                // Create the Directory if it doesnt Exist
                if (!Directory.Exists(dataDirectory))
                {
                    // The folder is created even when it stays empty. The properties search then
                    // finds nothing, and a warning is logged for that package.
                    Directory.CreateDirectory(dataDirectory);
                }

                // Cross-reference these directories with the well know xml 
                searchCorridorProperties = "Properties.*.xml";

                // Take the First Found Corridor Properties file and get the Mandatory One definied by CONSTANT = CorridorXXX.xml  
                string foundCorridorFileName = ((dataDirectory != null)
                    ? Directory.GetFiles(dataDirectory, searchCorridorProperties, SearchOption.AllDirectories)
                                .FirstOrDefault()
                    : null) ?? "";


                if (!string.IsNullOrEmpty(foundCorridorFileName))
                {

                    // Get basic Droperties from a Confiugraton File Handled by the PKT MAnager
                    string[] toprocess = new string[3];

                    // -> Image (1)
                    // -> Description (2)
                    // -> Help (3)

                    try
                    {
                        GetPackageConfiguration(foundCorridorFileName, out toprocess[0], out toprocess[1],
                                                 out toprocess[2]);
                    }
                    catch (System.Exception e)
                    {
                        // A properties file that lacks an element skips only its own package.
                        _logger.Err("Corridor Properties XML not found " + e.Message + "</color><br/>");
                        continue;
                    }

                    // Try to Find the Image.* with extension XML in the same folder  (Images,Help etc).  
                    string searchimageName = Path.GetFileNameWithoutExtension(cl.Name);

                    // Try to find the Icon for the Xml Configuration File
                    string foundImageFileName = ((dataDirectory != null)
                        ? Directory.GetFiles(dataDirectory, searchCorridorImageProperties,
                                             SearchOption.AllDirectories)
                                    .FirstOrDefault()
                        : null) ?? "";

                    // Swtich to the Images folder in cas they are within a ZIpped File (files will be simple named)
                    string locationPath = new FileInfo(Path.Combine(dataDirectory, toprocess[0]) ?? "").Exists
                                                ? Path.Combine(dataDirectory, toprocess[0])
                                                : foundImageFileName;

                    // Prepare the Tool properties (Icon etc).
                    ImageInfo ii = new ImageInfo();

                    // if we have an image then add it, 
                    // otherwise just do two and skip the checking....
                    if (!string.IsNullOrEmpty(locationPath))
                    {
                        // Prepare for Tool Item (use stockIcon image to be 
                        // shown in the tools pallette
                        ii = new ImageInfo() { ResourceFile = locationPath };
                    }

                    // Only if Exited, carry on and create a Tool Item
                    try
                    {

                        // Prepare new Tool for creation
                        Tool t = _myTools.CreateCommandTool(_myPalette,
                                                            searchimageName, ii, @"SAMPLETOOL """ + cl.Name + @"""");
                        // Adding properties
                        t.Description = toprocess[1];
                        t.ImageList.Add(ii);

                        // Help always points to Resources\Help.html beside the assembly. The
                        // package's help XML is passed as the third argument.
                        t.SetHelpInfo(Path.Combine(PathUtils.AssemblyDirectory, @"Resources\Help.html"), "hlVersion", toprocess[2]);

                    }
                    catch (System.Exception e)
                    {
                        // Any failure while creating one tool is logged, and the loop moves on to
                        // the next package.
                        _logger.Err("Corridor Properties XML not found " + e.Message + "</color><br/>");
                    }

                }

                else
                {
                    _logger.Wrn(Constants.Messages.NO_CORRIDOR_PROPERTY_FILE + dataDirectory + "</color><br/>");

                }
            }
        }

        /// <summary>
        /// Gets the needed data from the xml file 
        /// </summary>
        /// <param name="xmlConfigurationFile">AppData Configuration File</param>
        /// <param name="pathImage">Path Icon in the <Tool> tag</param>
        /// <param name="description">Description in the <Tool> tag</param>
        /// <param name="helpInfo"></param>
        private void GetPackageConfiguration(string xmlConfigurationFile, out string pathImage,
                                              out string description, out string helpInfo)
        {
            var package = new System.Xml.XmlDocument();
            package.Load(xmlConfigurationFile);

            // This takes the first sub-assembly element and its first "container" child. If either
            // node is absent, the next call throws a NullReferenceException.
            var toolNode = package.GetElementsByTagName(Constants.SUB_ASSEMBLY)[0].SelectNodes("container")[0];

            // Second child is the tool notes
            var cn = toolNode.SelectNodes(Constants.Nodes.TOOL_NODE)[0]; // TOOL CHILD

            var image = cn.SelectNodes(Constants.Nodes.IMAGE_NODE)[0] // IMAGE CHILD
                          .SelectNodes("image")[0];

            // The image element must carry a resourceId attribute; otherwise this line throws.
            pathImage = image.Attributes["resourceId"].Value;
            description = cn.SelectNodes(Constants.Nodes.DESCRIPTION)[0].InnerText;
            // The help element is required. Round-tripping it through XElement returns it as
            // indented XML text.
            helpInfo = XElement.Parse(toolNode.SelectSingleNode("help")!.OuterXml).ToString();
        }


        /// <summary>  
        /// Loads Catalogs in Palette  
        /// </summary>  
        public void LoadCatalogs()
        {
            // FindOrCreatePalette must run first, because it assigns _myPaletteManager.
            _myPaletteManager.LoadCatalogs();
        }

        #region Implementation of IDisposable

        /// <summary>  
        /// Disposing the  Tool Palette  Manager   
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            // Catalogs are unloaded only on an explicit Dispose; the finalizer path does nothing.
            _myPaletteManager?.UnloadCatalogs();
            _myPaletteManager = null;
            _cTool = null;
            _myPalette = null;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// The GUID on this class identifies the tool catalog. FindOrCreatePalette reads it to look
        /// up the existing catalog, so changing it makes an existing palette unfindable and leads
        /// to a new one being created.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [Guid("3B725500-0451-4081-A1BB-B37CE6A65767")]
        [ToolAttribute("IsrDemoTool", "ISR_DEMO_TOOL")]
        private class IsrDemoTool : CustomToolBase
        {
        }

        #endregion Nested Classes
    }
}
