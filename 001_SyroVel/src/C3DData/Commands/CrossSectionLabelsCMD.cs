/*
 * Runs the cross-section labels command. After a license check it loads persisted settings from a
 * JSON file in the application data folder, or creates that file from defaults. It then hands
 * those settings and the active editor to CrossSectionLabelsBL, asks it for user input and
 * generates the annotations. The settings object is written back to the same file only after
 * annotations are generated, so a cancelled prompt or an exception leaves the file unchanged.
 * Failures are logged, shown in a dialog and echoed to the command line, and the end-of-command
 * log line is written even when the license check returns early.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.C3DData.BL;
using SyroVel.PL.Models.CrossSectionLabels;
using SyroVel.Services;
using SyroVel.Utils;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class CrossSectionLabelsCMD : IC3DCMD
    {
        const string CMD = "ELLERIA_CrossSectionLabels";   // Command name
        public const string XDATA_APPNAME_old = "RDVSECELEV";
        public const string XDATA_APPNAME = "ELLERIA_SECELEV";

        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly ILicService _lic = App.GetService<ILicService>();
        private readonly IDataIOService _dataIO = App.GetService<IDataIOService>();
        private readonly IDialogService _dialog = App.GetService<IDialogService>();
        private Version _version = new(2025, 4, 22);   // Command version
        private readonly string _cmdSettingFilePath = Path.Combine(AppPath.AppDataC3DILDir, "CrossSectionLabels.settings.json") ?? "";
        private readonly Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
        private CrossSectionLabelsM _cmdSettings;
        private string _appName;

        public Version Version { get => _version; set => _version = value; }
        /// <summary>
        /// Defaults to scale 200; these values survive only when no settings file exists yet, since
        /// InitBySettingsFile otherwise replaces the whole object.
        /// </summary>
        public CrossSectionLabelsCMD()
        {
            ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            _cmdSettings = new CrossSectionLabelsM
            {
                Scale = 200
            };
            ed.WriteMessage($"LorriTo Civil3DIL Cross Section Labels, version: {Version}\n");   // Initial start command line message
            _appName = SD.APP_NAME + " " + "Сrosssection Labels";
        }

        [CommandMethod(CMD)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())  // Check license
                {
                    return;
                }
                _log.Inf("Start of command: " + $"LorriTo Civil3DIL Cross Section Labels, version: {Version}");   // Log start command
                InitBySettingsFile();
                CrossSectionLabelsBL bl = new(_cmdSettings, ed);
                
                CommandInputResultM input = bl.GetCommandInput();
                // A null result means no usable input was obtained; returning here skips both
                // annotation and the settings write.
                if(input == null)
                {
                    return;
                }
                bl.GenerateAnnotations(input);
                // Writes the same settings object that was passed to CrossSectionLabelsBL, so
                // whatever state it holds after generation is what gets persisted.
                WriteSettings();

                ed.WriteMessage("The cross section labels command was successfully completed");  // Command is complete

            }
            catch (Exception ex)
            {
                ErrHandler(ex, "Cross section labels error: {0}");
            }
            finally
            {

                _log.Inf("End of command: " + $"LorriTo Civil3DIL Cross Section Labels, version: {Version}");   // Log end command
            }
        }

        public void InitBySettingsFile()
        {
            // When the file exists its contents replace the constructor defaults; otherwise the
            // defaults are written so that later runs read them back.
            if (new FileInfo(_cmdSettingFilePath).Exists)
            {
                _cmdSettings = _dataIO.Read<CrossSectionLabelsM>(_cmdSettingFilePath);
            }
            else
            {
                _dataIO.Write(_cmdSettings, _cmdSettingFilePath);
            }
        }

        /// <summary>
        /// Only the log receives the exception text; the dialog and the command line show just the
        /// fixed message.
        /// </summary>
        private void ErrHandler(Exception ex, string logMsg)
        {
            _log.Err(logMsg + ": " + ex.Message);
            _dialog.ShowErr($"LorriTo Civil3DIL Cross Section Labels, version: {Version}", logMsg);
            ed.WriteMessage(logMsg + "\n");   // Add Error to command line
        }

        public void WriteSettings()
        {
            _dataIO.Write(_cmdSettings, _cmdSettingFilePath);
        }


    }
}
