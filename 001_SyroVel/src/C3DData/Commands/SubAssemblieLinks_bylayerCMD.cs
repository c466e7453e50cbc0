/*
 * Sets the colour of the link styles in the active Civil 3D drawing to ByLayer. Execute checks the
 * licence, logs a start line and calls SetSubAssemblieLinkColor with ByLayer. That method opens
 * each link style for write in one transaction and gives its model, plan and section display
 * styles that ACI colour. A failure inside SetSubAssemblieLinkColor is logged there and not
 * rethrown. Execute therefore writes the success message even when no style was changed. Only
 * errors raised in Execute itself reach its dialog and command-line report.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using AcApp= Autodesk.AutoCAD.ApplicationServices.Application;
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
    public class SubAssemblieLinks_bylayerCMD : IC3DCMD
    {
        #region Private Fields
        private Version version = new Version(2024, 1, 1);
        private string startCMD= "LorriTo Civil3DIL SubAssemblie links by layer, version: {0}";
        private string endCMD = "LorriTo Civil3DIL SubAssemblie links by layer, version: {0}";
        private string cmd = "ELLERIA_SubAssemblieLinks_bylayer";
        private readonly string sharedDir = Path.Combine(AppPath.AppDataC3DILDir, "SharedData") ?? "";
        const string jobSuccessfulCompleted = "The command was successfully completed";
        const string failedCommand = "Failed to operate the command.";
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();
        private readonly IC3DDataAccess c3dDataAccess = App.GetService<IC3DDataAccess>();
        private readonly IDialogService dialogService = App.GetService<IDialogService>();
        /// <summary>
        /// Bound to the document active when this per-document instance is created.
        /// </summary>
        private readonly Editor ed = AcApp.DocumentManager.MdiActiveDocument.Editor;

        const string startingCommand = "start of command: ";
        const string endingCommand = "End of command: ";
        const string failedSubAssemblieFillShowOff = "Failed link the subAssemblie by layer.";

        private string MsgCaption;
        /// <summary>
        /// ACI index 256 stands for ByLayer, so the link components take the colour of the layer
        /// they are on.
        /// </summary>
        const short ByLayer = 256;
        #endregion Private Fields

        #region Public Properties
        public Version Version { get => version; set => version = value; }
        #endregion

        /// <summary>
        /// The banner is written only when AutoCAD creates the instance for a document, not on each
        /// later run.
        /// </summary>
        public SubAssemblieLinks_bylayerCMD()
        {
            ed.WriteMessage(string.Format(startCMD, Version) + "\n");
            MsgCaption = $"{SD.APP_NAME}";
        }

        [CommandMethod(nameof(LorriToCommandT.ELLERIA_SubAssemblieLinks_bylayer))]
        public void Execute() 
        {
            try
            {
                // When the licence check fails the command returns without any message or change.
                if (!licService.CheckLic())
                    return;
                logService.Inf(startingCommand + string.Format(startCMD, Version) + "\n");

                // Any failure while recolouring is swallowed inside this call, so the success
                // message below is written regardless.
                SetSubAssemblieLinkColor(ByLayer);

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
        /// iColor is passed through to Color.FromColorIndex with ColorMethod.ByAci, so it must be a
        /// valid ACI index; the default of 256 gives ByLayer.
        /// </summary>
        public void SetSubAssemblieLinkColor(short iColor=ByLayer)
        {
            try
            {
                using Transaction transaction = c3dDataAccess.GetTransaction(out bool isOwnTransaction, false);

                // Each link style is opened for write inside the one transaction; ids that do not
                // open as a LinkStyle are skipped by the pattern match.
                foreach (ObjectId linkStyleId in CivilApplication.ActiveDocument.Styles.LinkStyles)
                {
                    if (transaction.GetObject(linkStyleId, OpenMode.ForWrite) is LinkStyle linkStyle)
                    {
                        // The model, plan and section display styles are recoloured; the link
                        // style's profile display is not touched.
                        linkStyle.GetDisplayStyleModel().Color = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, iColor);
                        linkStyle.GetDisplayStylePlan().Color = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, iColor);
                        linkStyle.GetDisplayStyleSection().Color = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, iColor);
                    }
                }

                // The commit happens only for a transaction this method owns; one supplied by a
                // caller is left for the caller to commit.
                if (isOwnTransaction) transaction.Commit();
            }
            catch (System.Exception)
            {
                // The exception is logged with fixed text only and then dropped, so neither its
                // message nor the failure reaches Execute.
                logService.Err(failedSubAssemblieFillShowOff);
            }
        }
    }
}
