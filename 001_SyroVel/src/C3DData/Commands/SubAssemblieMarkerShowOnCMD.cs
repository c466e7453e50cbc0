/*
 * Registers an AutoCAD command that, after a licence check, makes each Civil 3D marker style of
 * the active document visible in its model, plan, profile and section display styles. Execute is
 * the command entry point: it logs the start, calls SubaAsemblieMarkerShow with true, writes a
 * success line and logs the end. Exceptions raised in Execute itself are logged and shown in an
 * error dialog. SubaAsemblieMarkerShow catches its own failures and only logs them, so Execute
 * still reports success after such a failure.
 */
using Autodesk.AutoCAD.EditorInput;
using System;

namespace SyroVel.C3DData.Commands
{
    public class SubAssemblieMarkerShowOnCMD : IC3DCMD
    {
        /// <summary>
        /// Format template with one placeholder: with the default Version it yields "... Marker
        /// Show On, version: 2024.1.1". It is written on construction and used in the start and end
        /// log entries.
        /// </summary>
        private const string CMD_CARACTERSITIC_ZONE = "LorriTo Civil3DIL SubAssemblie Marker Show On, version: {0}";

        private const string cMD = "ELLERIA_SubAssemblieMarkerShow_on";
        /// <summary>
        /// Set in the constructor to SD.APP_NAME followed by the command name, and used as the
        /// title of the error dialog.
        /// </summary>
        private string AppName;
        private const string _CommandsComandSucceccMessage = "The command was successfully completed";
        private const string _Err_FailedToOperate = "Failed to operate the command.";
        private const string _Err_StartOfCommand = "start of command: ";
        private const string _End_OfCommand = "End of command: ";
        private const string _Err_Failed_MarkerShow = "Failed to show the subAssemblie marker.";

        public Version Version { get => _version; set => _version = value; }

        private Version _version = new(2024, 1, 1);

        private readonly Services.ILogService _log = App.GetService<Services.ILogService>();
        private readonly Services.ILicService _licenceManager = App.GetService<Services.ILicService>();
        private readonly Services.IC3DDataAccess _c3dDataAccess = App.GetService<Services.IC3DDataAccess>();
        private readonly Services.IDialogService _ide = App.GetService<Services.IDialogService>();
        private readonly string COMMAND_SETTINGS_FILE_PATH = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, Include.MarkerShowOnCMDSettingsFile) ?? "";
        /// <summary>
        /// Taken from the document that is active when the instance is created. Field initializers
        /// run before the constructor body, so it is already set for the banner written there.
        /// </summary>
        private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        public SubAssemblieMarkerShowOnCMD()
        {
            ed.WriteMessage(string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);
            AppName = SD.APP_NAME + cMD;
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(cMD)]
        public void Execute()
        {
            try
            {
                // on vérifie que la licence est correcte
                if (!_licenceManager.CheckLic())
                {
                    // With an invalid licence the command ends here with no log entry and no
                    // message from this method.
                    return;
                }

                _log.Inf(_Err_StartOfCommand + string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);

                SubaAsemblieMarkerShow(true);
                ed.WriteMessage(_CommandsComandSucceccMessage);

                _log.Inf(_End_OfCommand + string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);

            }
            catch (System.Exception ex)
            {
                // The error entry reuses the start-of-command prefix, followed by the exception
                // text.
                _log.Err(_Err_StartOfCommand + ex.Message + Environment.NewLine);
                _ide.ShowErr(AppName, _Err_FailedToOperate);
                ed.WriteMessage(_Err_FailedToOperate);
            }

        }



        public void SubaAsemblieMarkerShow(bool bVisible)
        {
            try
            {
                bool isTransactionInProgress;
                using (var transaction = _c3dDataAccess.GetTransaction(out isTransactionInProgress, false))
                {
                    // Entries that do not open as a MarkerStyle are skipped by the pattern match.
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId markerId in Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Styles.MarkerStyles)
                    {
                        // Open marker style for write
                        if (transaction.GetObject(markerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.Styles.MarkerStyle style)
                        {

                            // The same flag goes to all four display views. Passing false would
                            // hide them in the same way.
                            style.GetMarkerDisplayStyleModel().Visible = bVisible;
                            style.GetMarkerDisplayStylePlan().Visible = bVisible;
                            style.GetMarkerDisplayStyleProfile().Visible = bVisible;
                            style.GetMarkerDisplayStyleSection().Visible = bVisible;

                        }
                    }

                    // Changes are committed only when GetTransaction reports true through its out
                    // flag. Otherwise this method does not commit them.
                    if (isTransactionInProgress)
                    {
                        transaction.Commit();
                    }
                }
            }
            catch (Exception)
            {
                // The exception detail is not recorded, and the caller sees a normal return.
                _log.Err(_Err_Failed_MarkerShow);
            }

        }
    }
}
