/*
 * Hides the area fill of the shape styles in the active Civil 3D drawing. Execute checks the
 * licence, logs a start line and calls SubAssemblieFillShow(false), which opens each shape style
 * for write inside one transaction and hides its Area component in all four view types. Execute
 * then reports success on the command line. A failure inside the helper is logged and rethrown
 * with a fixed message. Execute catches it, logs it, shows an error dialog and echoes the failure
 * on the command line.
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
    public class SubAssemblieFillShowOffCMD : IC3DCMD
    {
        #region Private Fields
        private Version version = new Version(2024, 1, 1);
        private string startCMD= "LorriTo Civil3DIL SubAssemblie Fill Show Off, version: {0}";
        private string endCMD = "LorriTo Civil3DIL SubAssemblie Fill Show Off, version: {0}";
        private string cmd = "ELLERIA_SubAssemblieFillShow_off";
        private readonly string sharedDir = Path.Combine(AppPath.AppDataC3DILDir, "SharedData") ?? "";
        const string jobSuccessfulCompleted = "The command was successfully completed";
        const string failedCommand = "Failed to operate the command.";
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();
        private readonly IC3DDataAccess c3dDataAccess = App.GetService<IC3DDataAccess>();
        private readonly IDialogService dialogService = App.GetService<IDialogService>();
        /// <summary>
        /// The editor is taken from whichever document is active when AutoCAD creates this
        /// per-document instance, so messages go to that document's command line.
        /// </summary>
        private readonly Editor ed = AcApp.DocumentManager.MdiActiveDocument.Editor;

        const string startingCommand = "start of command: ";
        const string endingCommand = "End of command: ";
        const string failedSubAssemblieFillShowOff = "Failed to hide the subAssemblie fill.";

        private string MsgCaption;
        #endregion Private Fields

        #region Public Properties
        public Version Version { get => version; set => version = value; }
        #endregion

        /// <summary>
        /// The banner is written once per instance, that is on the first run of the command in a
        /// document; later runs only log their start line from Execute.
        /// </summary>
        public SubAssemblieFillShowOffCMD()
        {
            ed.WriteMessage(string.Format(startCMD, Version) + "\n");
            MsgCaption = $"{SD.APP_NAME}";
        }

        [CommandMethod(nameof(LorriToCommandT.ELLERIA_SubAssemblieFillShow_off))]
        public void Execute() 
        {
            try
            {
                // Without a valid licence the command ends here silently, with nothing logged,
                // changed or shown.
                if (!licService.CheckLic())
                    return;
                logService.Inf(startingCommand + string.Format(startCMD, Version) + "\n");

                SubAssemblieFillShow(false);

                ed.WriteMessage($"{jobSuccessfulCompleted}");
                logService.Inf(endingCommand + string.Format(endCMD, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                // When the error came from SubAssemblieFillShow, ex.Message is its fixed failure
                // text, because that method replaces the original exception; the dialog and
                // command line get only the generic failedCommand.
                logService.Err(failedCommand + ex.Message + "\n");
                dialogService.ShowErr(MsgCaption, failedCommand);
                ed.WriteMessage($"{failedCommand}");
            }
        }

        /// <summary>
        /// Turn the fill display of all shape styles on or off
        /// </summary>
        /// <param name="isOn"></param>
        public void SubAssemblieFillShow(bool isOn)
        {
            // The using declaration disposes the transaction when the try block ends, so if an
            // exception is thrown before Commit, none of the style changes are committed here.
            try
            {
                using Transaction transaction = c3dDataAccess.GetTransaction_v2(out bool isOwnTransaction);

                foreach (ObjectId shapeStyleId in CivilApplication.ActiveDocument.Styles.ShapeStyles)
                {
                    // The pattern match skips any id that does not open as a ShapeStyle instead of
                    // throwing.
                    if (transaction.GetObject(shapeStyleId, OpenMode.ForWrite) is ShapeStyle shapeStyle)
                    {
                        // Only the Area display component is switched, in plan, model, profile and
                        // section alike; the style's other display components keep their current
                        // visibility.
                        shapeStyle.GetDisplayStylePlan(ShapeDisplayStyleType.Area).Visible = isOn;
                        shapeStyle.GetDisplayStyleModel(ShapeDisplayStyleType.Area).Visible = isOn;
                        shapeStyle.GetDisplayStyleProfile(ShapeDisplayStyleType.Area).Visible = isOn;
                        shapeStyle.GetDisplayStyleSection(ShapeDisplayStyleType.Area).Visible = isOn;
                    }
                }

                // isOwnTransaction, set by GetTransaction_v2, decides whether this method commits;
                // a transaction it did not start is left for its owner to commit.
                if (isOwnTransaction) transaction.Commit();
            }
            catch (System.Exception ex)
            {
                // The original message is logged here before the exception is replaced by one
                // carrying only the fixed text.
                logService.Err(failedSubAssemblieFillShowOff + " " + ex.Message);
                throw new System.Exception(failedSubAssemblieFillShowOff);
            }
        }
    
    }
}
