/*
 * Adds a palette button that NetLoads a file the user picks, once a license check passes. Execute
 * first loads saved settings into _dt through getAddPktDt. It then lets the user pick a file and
 * calls FindOrCreatePalette, which finds or makes the palette and stores it in _tlp and _ci. It
 * adds a command tool to that palette and writes _dt back to the settings file. _dt must be loaded
 * before FindOrCreatePalette runs, because the palette search and the button both read PalName,
 * CatName, PktName and PktPath from it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Windows.ToolPalette;
using SyroVel.PL.Models.AddPkt;
using SyroVel.Services;
using SyroVel.Utils;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DrawingColor = System.Drawing.Color;
using DrawingSize = System.Drawing.Size;

namespace SyroVel.C3DData.Commands
{
    public class AddPktCMD : IC3DCMD
    {
        private const string _title = "LorriTo Civil3DIL Show TP, version: {0}";
        private const string _cmdName = "ELLERIA_ADD_PKT";
        private const string _msgDone = "The Add PKT command was successfully completed";
        private const string _msgFailed = "Failed to operate the command.";
        private const string _msgStart = "Start of command: ";
        private const string _msgEnd = "End of command: ";
        private const string _msgNoLic = "a valid license not found, the command will be interrupted.";
        private const string _msgTabFailed = "Failed to create tab.";
        private readonly Editor _ed;
        private readonly ILogService _s;
        private readonly ILicService _lic;
        private readonly IDataIOService _dtr;
        private readonly IDialogService _dlg;
        private readonly string _adp;
        private string _me;
        private Version _v = new Version(2024, 1, 1);
        public Version Version { get => _v; set => _v = value; }

        private readonly IC3DDataAccess _dti = App.GetService<IC3DDataAccess>();
        private AddPktM _dt;
        private IsrDemoTool _mt;
        private CatalogItem _ci;
        private Palette _tlp;
        private ToolPaletteManager _m;

        public AddPktCMD()
        {
            _ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
            _s = App.GetService<ILogService>();
            _lic = App.GetService<ILicService>();
            _dtr = App.GetService<IDataIOService>();
            _dlg = App.GetService<IDialogService>();
            // Full path of the settings file; getAddPktDt reads it and Execute writes to it.
            _adp = Path.Combine(SyroVel.Utils.AppPath.AppDataC3DILDir, ResToolTips.FN_ADD_PKT_SETTINGS) ?? "";
            _me = SD.APP_NAME + " - ";
            _m = ToolPaletteManager.Manager;
            // Catalogs are loaded here so that FindOrCreatePalette can search _m.Catalogs on the
            // first run.
            _m.LoadCatalogs();
            // Set up tools
            _mt = new IsrDemoTool();
            // _tlp and _ci stay null until FindOrCreatePalette finds or creates the palette.
            _tlp = null;
            _ci = null;
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(_cmdName)]
        public void Execute()
        {
            try
            {
                // Without a license the method logs and returns before any settings are read or
                // written.
                if (!_lic.CheckLic())
                {
                    _s.Inf($"Command {_cmdName}:{Version} {_msgNoLic}\n");
                    return;
                }

                _s.Inf(_msgStart + string.Format(_title, Version) + "\n");
                // This must run before the dialog, because _dt.PktPath is the dialog's starting
                // folder.
                getAddPktDt();

                var fPath = _dlg.OpenFileDialog([Consts.FILTER_DWG_LSP_MNU_VLX_DVB], _dt.PktPath); // show file select dialog
                // If the dialog is cancelled or the file no longer exists, the stored PktName and
                // PktPath are kept, so the button still points at the last chosen file.
                if (!string.IsNullOrEmpty(fPath))
                {
                    if (File.Exists(fPath))
                    {
                        _dt.PktName = Path.GetFileName(fPath);
                        _dt.PktPath = Path.GetDirectoryName(fPath);
                    }
                }

                var imageInfo = new ImageInfo()
                {
                    Size = new DrawingSize(65, 65)
                };
                // A false result means an AutoCAD runtime exception was already logged, so no tool
                // is added. Other exception types reach the catch below.
                if (FindOrCreatePalette())
                {
                    // The button text and the load command both come from the stored PktName and
                    // PktPath; forward slashes keep the path intact inside the LISP string.
                    var loadPath = Path.Combine(_dt.PktPath ?? "", _dt.PktName ?? "").Replace("\\", "/");
                    _mt.CreateCommandTool(_tlp, _dt.PktName, imageInfo, "(command \"_.NetLoad\" \"" + loadPath + "\" pause)");
                }

                _m.LoadCatalogs();
                // Saving _dt makes the chosen file the default for the next run.
                _dtr.Write(_dt, _adp);
                _ed.WriteMessage("\n\r" + _msgDone + "\n\r");
                _s.Inf(_msgEnd + string.Format(_title, Version) + "\n");
            }
            catch (Exception ex)
            {
                // On failure the settings file is not rewritten with the current choice.
                _s.Err(_msgFailed + ex.Message + "\n");
                _dlg.ShowErr(_me, "\n\r" + _msgFailed);
                _ed.WriteMessage("\n\r"+ _msgFailed + "\n\r");
            }
        }

        /// <summary>
        /// If the settings file exists, it is read. Otherwise defaults come from IC3DDataAccess and
        /// are written at once, so later runs read the file instead.
        /// </summary>
        private void getAddPktDt()
        {
            var dtFile = new FileInfo(_adp);
            if (dtFile.Exists)
            {
                _dt = _dtr.Read<AddPktM>(_adp);
            }
            else
            {
                _dt = _dti.GetAddPktData();
                _dtr.Write(_dt, _adp);
            }
        }

        /// <summary>
        /// The GUID on IsrDemoTool identifies the stock catalog. When that catalog exists, every
        /// catalog's children are scanned for a name equal to PalName, ignoring case and
        /// surrounding spaces, so " Tools " matches "tools". If nothing is found, a category named
        /// CatName and a palette named PalName are created, and _ci is found again by name. Only
        /// Autodesk runtime exceptions are turned into false.
        /// </summary>
        public bool FindOrCreatePalette()
        {
            try
            {
                // Look for existing
                var tmAtr = (GuidAttribute)typeof(IsrDemoTool).GetCustomAttributes(typeof(GuidAttribute), false)[0];
                var cid = new Guid(tmAtr.Value);
                if (_m.StockToolCatalogs.Find(cid) != null)
                {
                    foreach (CatalogItem cat in _m.Catalogs)
                    {
                        for (var i = 0; i < cat.ChildCount; i++)
                        {
                            var unknown = cat.GetChild(i);
                            if (unknown != null && string.Equals(unknown.Name.Trim(), _dt.PalName.Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                // If the matching child is not a Palette, _tlp stays null. The
                                // outer loop then keeps searching, and a new palette may be
                                // created.
                                _tlp = unknown as Palette;
                                _ci = unknown;
                                break;
                            }
                        }
                        if (_tlp != null)
                        {
                            break;
                        }
                    }
                }
                if (_tlp == null)
                {
                    var cat = _mt.CreateStockTool(_dt.CatName); // Create a tool category
                    _tlp = _mt.CreatePalette(cat, _dt.PalName); // Create a tool palette
                    _ci = findPalette(cid);
                }
                return true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                _s.Err(_msgTabFailed + ex.Message + "\n");
                _ed.WriteMessage("\n" + _msgTabFailed);
                return false;
            }
        }
        /// <summary>
        /// Runs the same name search as FindOrCreatePalette but returns the first match. It returns
        /// null when the stock catalog is missing or no name matches.
        /// </summary>
        private CatalogItem findPalette(Guid cid)
        {
            if (_m.StockToolCatalogs.Find(cid) != null)
            {
                foreach (CatalogItem cat in _m.Catalogs)
                {
                    for (var i = 0; i < cat.ChildCount; i++)
                    {
                        var unknown = cat.GetChild(i);
                        if (unknown != null && string.Equals(unknown.Name.Trim(), _dt.PalName.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            return unknown;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changing the GUID below would stop FindOrCreatePalette from finding a catalog created
        /// under the old GUID.
        /// </summary>
        [ToolAttribute("IsrDemoTool", "ISR_DEMO_TOOL")]
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
        [System.Runtime.InteropServices.GuidAttribute("3B725500-0451-4081-A1BB-B37CE6A65767")]
        private class IsrDemoTool : CustomToolBase
        {
            public IsrDemoTool() { }
        }
    }
}
