/*
 * Runs the Group to Reg command. After a licence check and a start log entry, it builds a fresh
 * PGroup2REGVM and passes it to pLSrv.ShowPGroup2REG. When that call returns true, it saves the
 * view model's settings and reports success on the command line. On an error it still saves the
 * settings when a view model exists, logs the message and shows an error dialog. A finally block
 * closes the view model's window on every path. OnOk and OnCancel take an object parameter; OnOk
 * writes Settings to settingsPath, and both close that same window through Cancel.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Models.PGroup2REGM;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Windows;

namespace SyroVel.C3DData.Commands
{
    public class PGroup2REGCMD : IC3DCMD
    {
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly IDataIOService dataIOService = App.GetService<IDataIOService>();
        private readonly IPLSrv pLSrv = App.GetService<IPLSrv>();
        private readonly ILicService licSrv = App.GetService<ILicService>();
        private readonly IDialogService dialogService = App.GetService<IDialogService>();

        /// <summary>
        /// This is the file OnOk writes the view model's Settings to: a fixed name under
        /// AppPath.AppDataC3DILDir.
        /// </summary>
        private readonly string settingsPath = Path.Combine(AppPath.AppDataC3DILDir, Const.EXPCLASPROJTOOLS_XML_PATH_TDA) ?? "";
        /// <summary>
        /// The editor is captured once at construction, so messages go to the document that was
        /// active then, and constructing this class needs an active document.
        /// </summary>
        private readonly Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private PGroup2REGVM m_PGroup2REGVM;
        private string msgCaption;
        private const string cmdMsg = "LorriTo Civil3DIL Group to Reg, version: {0}";
        private const string cmdName = "ELLERIA_PGroup2Reg";
        private const string successMsg = "The Group to Reg command was successfully completed";
        private const string failMsg = "Failed to operate the Group to Reg command.";
        private const string startMsg = "Start of command: ";
        private const string endMsg = "End of command: ";
        private const string cancelFailMsg = "Cancel Command failure";
        /// <summary>
        /// The default is 2024.1.1. It fills cmdMsg's {0} for the constructor banner and for the
        /// start and end log lines.
        /// </summary>
        private Version version = new Version(2024, 1, 1);
        public Version Version { get => version; set => version = value; }
        public PGroup2REGCMD()
        {
            ed.WriteMessage(string.Format(cmdMsg, Version) + Environment.NewLine);
            msgCaption = SD.APP_NAME + " . " + OutputStrings.CMD_PGROUP2REG;
        }

        [CommandMethod("ELLERIA_PGroup2Reg")]
        public void Execute()
        {
            try
            {
                if (!licSrv.CheckLic())
                    return;

                logService.Inf(startMsg + string.Format(cmdMsg, Version) + Environment.NewLine);

                m_PGroup2REGVM = new PGroup2REGVM();

                // The view model is recreated on each run. Settings are written and success
                // reported only when the dialog call returns true; a false result goes straight to
                // the end log.
                if (pLSrv.ShowPGroup2REG(m_PGroup2REGVM))
                {
                    m_PGroup2REGVM.WriteSettings();
                    ed.WriteMessage("The Group to Reg command was successfully completed");
                }
                logService.Inf(endMsg + string.Format(cmdMsg, Version) + Environment.NewLine);
            }
            catch (System.Exception ex)
            {
                // This is null-conditional because the exception can arrive before the view model
                // is assigned, for example from the licence check. When the view model exists, its
                // settings are still saved before the error is shown.
                m_PGroup2REGVM?.WriteSettings();
                logService.Err("Ошибка выполнения команды:" + ex.Message + Environment.NewLine);
                dialogService.ShowErr(msgCaption, "Failed to operate the Group to Reg command.");
                ed.WriteMessage("");
            }
            finally
            {
                // This runs on every exit, including the early return after a failed licence
                // check. Cancel does nothing when there is no view model or window.
                Cancel();
            }
        }

        private bool CanCancel(object a) { return true; }

        private void OnCancel(object a)
        {
            try
            {
                Cancel();
            }
            catch (System.Exception ex)
            {
                // The view model's dialog title identifies which dialog failed in the log entry.
                logService.Err($"{m_PGroup2REGVM.GetDialogTitle()}; message box Cancel; Error:{ex.Message}" + Environment.NewLine);
            }
        }

        private bool CanOk(object a) { return true; }

        private void OnOk(object a)
        {
            try
            {
                // CouldOk returns true, so the write goes ahead whenever OnOk runs.
                if (!CouldOk())
                    return;

                // Settings are persisted before the window is closed, so an exception from the
                // write skips the close and is only logged.
                dataIOService.Write(m_PGroup2REGVM.Settings, settingsPath);
                Cancel();
            }
            catch (System.Exception ex)
            {
                logService.Err("Ошибка выполнения команды:" + ex.Message + Environment.NewLine);
                ed.WriteMessage("");
            }
        }

        private bool CouldOk()
        {
            return true;
        }

        private void Cancel()
        {
            // Both guards make Cancel a no-op before the dialog exists. Window is cast to a WPF
            // Window so Close can be called on it.
            if (m_PGroup2REGVM == null || m_PGroup2REGVM.Window == null)
                return;

            ((Window)(m_PGroup2REGVM.Window))?.Close();
        }
    }
}
