using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command that lets the user pick a drawing template and opens a new drawing created from it.
    /// </summary>
    public class TemplatesCMD : IC3DCMD
    {
        /// <summary>
        /// The template server: the setting SYROVEL_TEMPLATES_SERVER (environment), else this machine.
        /// </summary>
        public static string TEMPLATES_SERVER => Environment.GetEnvironmentVariable("SYROVEL_TEMPLATES_SERVER") ?? "http://127.0.0.1:5081/";

        /// <summary>The folder of the templates on the server; file names are appended to it.</summary>
        public static string TEMPLATES_BASE_URI => TEMPLATES_SERVER.TrimEnd('/') + "/" + "C3D/Files/Civil 3D Training/C3D_Metric_Training(2022)-v1.1/Training Files/Civil 3D (Metric) Training/Training Files" + "/";

        //const
        private const string CMD_CARACTERSITIC_ZONE = "LorriTo Civil3DIL Templates, version: {0}";

        //ELLERIA_Templates
        private const string CMD = "ELLERIA_Templates";
        private const string _CommandsComandSucceccMessage = "Templates command was successfully completed";
        private const string _Err_FailedToOperate = "Failed to operate the Templates command.";
        private const string _Comment_Start_OfCommand = "Start of command: ";
        private const string _Comment_End_OfCommand = "End of command: ";
        private const string _CommandCancelFailure = "Cancel Command failure";
        private const string _TitleString = "Drawing Templates";

        public Version Version { get => _version; set => _version = value; }
        /// <summary>
        /// This command carries its own version, separate from the other commands.
        /// </summary>
        private Version _version = new(2025, 5, 8);
        private TemplatesVM _templatesVM;

        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _data = App.GetService<IDataIOService>();
        private readonly IPLSrv _cmdSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licenceManager = App.GetService<ILicService>();
        private readonly IDialogService _ide = App.GetService<IDialogService>();
        private readonly IC3DDataAccess _c3dData = App.GetService<IC3DDataAccess>();
        private readonly string COMMAND_SETTINGS_FILE_PATH = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, SD.TemplateFilesetupFileName) ?? "";
        private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;


        [Autodesk.AutoCAD.Runtime.CommandMethod(CMD)]
        public void Execute()
        {

            // Built before the try, so an exception here is not handled by catch_handler.
            var windowTitle = SD.APP_NAME + "," + _TitleString + "," + Version.ToString();



            try
            {
                // on vérifie que la licence est correcte
                if (!_licenceManager.CheckLic())
                {
                    return;
                }

                _log.Inf(_Comment_Start_OfCommand + string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);

                _templatesVM = new TemplatesVM();
                _templatesVM.Title = _TitleString;
                _templatesVM.WindowTitle = windowTitle;
                _templatesVM.Version = Version;
                _templatesVM.CmdSettingFilePath = COMMAND_SETTINGS_FILE_PATH;
                // Must follow setting CmdSettingFilePath, since the UI is initialised from that
                // file.
                _templatesVM.UIInitBySettingsFile();


                // Settings are saved and a drawing created only when the dialog returns true;
                // unlike the other commands nothing is saved on cancel.
                if (_cmdSrv.ShowTemplates(_templatesVM))
                {
                    _templatesVM.WriteSettings(_templatesVM.SettingsM);
                    // Settings are written before the drawing is created, so they persist even if
                    // creating the drawing throws.
                    NewDrowing_rcsM(_templatesVM.NewDrowingTemplatePath);
                    ed.WriteMessage(_CommandsComandSucceccMessage);
                }

                return;
            }
            catch (Exception ex)
            {
                catch_handler(ex, _Err_FailedToOperate);
                return;
            }
            finally
            {
                _log.Inf(_Comment_End_OfCommand + string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version));

                // The window is closed only while it is the active window; otherwise it is left as
                // is.
                _close_window();
            }

        }
        private void catch_handler(Exception ex, string msg)
        {
            _log.Err(msg + Environment.NewLine + ex.Message);
            _ide.ShowErr(string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version), msg);
            ed.WriteMessage(msg + Environment.NewLine);
        }

        private void _close_window()
        {
            if (_templatesVM != null && _templatesVM.Window != null && _templatesVM.Window.IsActive)
            {
                _templatesVM.Window.Close();
            }
        }
        /// <summary>
        /// Creates a new drawing from an existing DWG file, saves it as a copy in the AutoCAD 2018 format and opens it.
        /// </summary>
        /// <param name="sourceDwgPath">The path to the source DWG file.</param>
        private void NewDwgFromExisting_rcsM(string sourceDwgPath)
        {
            // Null or empty input returns without creating a document.
            if (string.IsNullOrEmpty(sourceDwgPath)) return;

            var docManager = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;

            // Create a new drawing based on the source DWG file
            var sourceDoc = docManager.Add(sourceDwgPath);

            // Define the new file path
            string directory = System.IO.Path.GetDirectoryName(sourceDwgPath);
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(sourceDwgPath);
            // The copy sits beside the source with a "_2013" suffix, for example C:\d\road.dwg
            // becomes C:\d\road_2013.dwg.
            string newDwgPath = System.IO.Path.Combine(directory, $"{fileNameNoExt}_2013.dwg");

            // Delete the file if it already exists
            if (System.IO.File.Exists(newDwgPath))
            {
                // An existing file at that path is deleted without asking.
                System.IO.File.Delete(newDwgPath);
            }

            // Save the file in the AutoCAD 2018 format
            sourceDoc.Database.SaveAs(newDwgPath, DwgVersion.AC1032);

            // Open the saved file
            var newDoc = docManager.Open(newDwgPath, false);

            // Activate the new file in the AutoCAD interface
            docManager.MdiActiveDocument = newDoc;
        }
        /// <summary>
        /// Creates a new drawing using sourceDwgPath as its template and makes it the active
        /// document; null or empty does nothing.
        /// </summary>
        private void NewDrowing_rcsM(string sourceDwgPath)
        {
            // An empty path, for example when no template was chosen, ends quietly and the success
            // message is still written.
            if (string.IsNullOrEmpty(sourceDwgPath)) return;

            var docManager = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;

            // Create a new drawing based on the template file
            var sourceDoc = docManager.Add(sourceDwgPath);

            // Activate the new file in the AutoCAD interface
            docManager.MdiActiveDocument = sourceDoc;
        }
    }
}
