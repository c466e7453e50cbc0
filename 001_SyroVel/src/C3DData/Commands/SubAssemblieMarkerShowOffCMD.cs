/*
 * Hides the marker display of the marker styles in the active Civil 3D drawing. Execute checks the
 * licence, logs a start line and calls SubaAsemblieMarkerShow(false). That method opens each
 * marker style for write in one transaction and sets its marker display to invisible in model,
 * plan, profile and section views. Errors inside that method are logged and swallowed, so Execute
 * still reports success. Execute's own catch, which shows a dialog and a command-line message,
 * handles only exceptions raised outside the helper.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using SyroVel.Services;
using SyroVel.Commands;
using SyroVel.Utils;
using Autodesk.AutoCAD.Runtime;

namespace SyroVel.C3DData.Commands
{
    // This class is instantiated by AutoCAD for each document when
    // a command is called by the user the first time in the context
    // of a given document. In other words, non static data in this class
    // is implicitly per-document!
    public class SubAssemblieMarkerShowOffCMD : IC3DCMD
    {
        #region Private Fields
        private Version version = new Version(2024, 1, 1);
        private string startCMD= "LorriTo Civil3DIL SubAssemblie Marker Show Off, version: {0}";
        private string endCMD = "LorriTo Civil3DIL SubAssemblie Marker Show Off, version: {0}";
        private string cmd = "ELLERIA_SubAssemblieMarkerShow_off";
        private readonly string sharedDir = Path.Combine(AppPath.AppDataC3DILDir, "SharedData") ?? "";
        const string jobSuccessfulCompleted = "The command was successfully completed";
        const string failedCommand = "Failed to operate the command.";
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();
        private readonly IC3DDataAccess c3dDataAccess = App.GetService<IC3DDataAccess>();
        private readonly IDialogService dialogService = App.GetService<IDialogService>();
        /// <summary>
        /// Taken from the document active at construction, which for this per-document instance is
        /// the document it serves.
        /// </summary>
        private readonly Editor ed = AcApp.DocumentManager.MdiActiveDocument.Editor;

        const string startingCommand = "start of command: ";
        const string endingCommand = "End of command: ";
        const string failedSubAssemblieMarkerShowOff = "Failed to hide the subAssemblie marker.";

        private string MsgCaption;
        #endregion Private Fields

        #region Public Properties
        public Version Version { get => version; set => version = value; }
        #endregion

        /// <summary>
        /// Because the constructor runs once per document instance, this banner shows only on the
        /// command's first use in each drawing.
        /// </summary>
        public SubAssemblieMarkerShowOffCMD()
        {
            ed.WriteMessage(string.Format(startCMD, Version) + "\n");
            MsgCaption = $"{SD.APP_NAME}";
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(nameof(LorriToCommandT.ELLERIA_SubAssemblieMarkerShow_off))]
        public void Execute() 
        {
            try
            {
                // A failed licence check ends the command with no log entry and no change to the
                // styles.
                if (!licService.CheckLic())
                    return;
                logService.Inf(startingCommand + string.Format(startCMD, Version) + "\n");

                // Passing false hides the markers; the method would show them if given true.
                SubaAsemblieMarkerShow(false);

                // This line runs even if marker updating failed, because SubaAsemblieMarkerShow
                // does not rethrow.
                ed.WriteMessage($"{jobSuccessfulCompleted}");
                logService.Inf(endingCommand + string.Format(endCMD, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                logService.Err(failedCommand + ex.Message + "\n");
                dialogService.ShowErr(MsgCaption, failedCommand);
                ed.WriteMessage($"{failedCommand}");
            }
        }

        /// <summary>
        /// Change the makers visivility on or off
        /// </summary>
       /// <param name="bVisible">bool</param>
        public void SubaAsemblieMarkerShow(bool bVisible)
        {
            // The using declaration disposes the transaction when the try block ends; if an
            // exception is thrown before Commit, no marker change is committed here.
            try
            {
                using Transaction transaction = c3dDataAccess.GetTransaction(out bool isOwnTransaction, false);

                foreach (ObjectId markerStyleId in CivilApplication.ActiveDocument.Styles.MarkerStyles)
                {
                    // A non-MarkerStyle result from GetObject is skipped instead of raising a cast
                    // error.
                    if (transaction.GetObject(markerStyleId, OpenMode.ForWrite) is MarkerStyle markerStyle)
                    {
                        // All four view types are set to the same value, so a marker stays hidden
                        // or shown the same way in model, plan, profile and section.
                        markerStyle.GetMarkerDisplayStyleModel().Visible = bVisible;
                        markerStyle.GetMarkerDisplayStylePlan().Visible = bVisible;
                        markerStyle.GetMarkerDisplayStyleProfile().Visible = bVisible;
                        markerStyle.GetMarkerDisplayStyleSection().Visible = bVisible;
                    }
                }

                // Only a transaction that this method started, as reported by isOwnTransaction, is
                // committed here.
                if (isOwnTransaction) transaction.Commit();
            }
            catch (System.Exception)
            {
                // Only the fixed text is logged and the exception is not rethrown, so the caller
                // cannot tell that the update failed.
                logService.Err(failedSubAssemblieMarkerShowOff);
            }
        }
    }
}
