using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Models.RoadSlopeCalc;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Reflection;



namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// AUTOCAD command implementation
    /// </summary>
    public class RoadSlopeCalcCMD : IC3DCMD
    {
        #region Class-specific constants --------------------------------------

        /// <summary>
        /// Version info string of the executed assembly
        /// </summary>
        private const string VERSION_INFO = "LorriTo Civil3DIL Road Slope Calc, version: {0}";

        /// <summary>
        /// Name of the command appeared in the command-line when executed
        /// </summary>
        private const string COMMAND_NAME = "ELLERIA_RoadSlopeCalc";

        /// <summary>
        /// End message for the command in the command-line
        /// </summary>
        private const string SUCCESS_END_MESSAGE =
            "The command was successfully completed";

        /// <summary>
        /// Failure message for the command in the command-line
        /// </summary>
        private const string FAIL_MESSAGE =
            "Failed to operate the command.";

        /// <summary>
        /// Logging message for the beginning of the command
        /// </summary>
        private const string START_OF_COMMAND_MESSAGE =
            "start of command: ";

        /// <summary>
        /// Logging message for the end of the command
        /// </summary>
        private const string END_OF_COMMAND_MESSAGE =
            "End of command: ";

        #endregion --------------------------------------- Class-specific constants



        #region Variables -----------------------------------------------------
        /// <summary>
        /// Services are resolved from the application container when the command object is built,
        /// so the container must be set up before AutoCAD creates this class.
        /// </summary>
        private readonly ILogService _log
            = App.GetService<ILogService>();
        private readonly IDataIOService _dataIO
            = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv
            = App.GetService<IPLSrv>();
        private readonly ILicService _licSrv
            = App.GetService<ILicService>();       
        private readonly IDialogService _dialogSrv
            = App.GetService<IDialogService>();       

        /// <summary>
        /// Assembly version
        /// </summary>
        private Version _version = new Version(
            2024,
            1,
            1);

        /// <summary>
        /// The serialized running data that is saved before closing.
        /// </summary>
        private readonly string _cmdDataFilePath = Path.Combine(
            AppPath.AppDataC3DILDir, @"RoadSlopeCalc.json") ?? "";

        /// <summary>
        /// The AutoCAD editor used to interact with the current AutoCAD application
        /// </summary>
        private readonly Editor _acEd = Application.DocumentManager
            .MdiActiveDocument.Editor;
        #endregion --------------------------------------------------- Variables



        #region Constructors --------------------------------------------------
        /// <summary>
        /// Default constructor
        /// </summary>
        public RoadSlopeCalcCMD()
        {
            // Runs on construction, so the version line is echoed even when the licence check
            // later stops the command.
            _acEd.WriteMessage(
                String.Format(
                    VERSION_INFO, this.Version) + "\n");

            // Used only as the caption of the error dialog shown from the catch block of Execute.
            ErrorBoxTitle = $"{SD.APP_NAME} " + COMMAND_NAME;
        }
        #endregion ------------------------------------------------- Constructors

        #region Properties ----------------------------------------------------
        /// <summary>
        /// Assembly version
        /// </summary>
        public Version Version
        {
            get => _version;
            set => _version = value;
        }

        private string ErrorBoxTitle { get; set; }
        private RoadSlopeCalcVM? Vm { get; set; }
        #endregion ------------------------------------------------- Properties

        #region Command methods -----------------------------------------------
        /// <summary>
        /// AutoCAD command implementation
        /// </summary>
        [CommandMethod(COMMAND_NAME)]
        public void Execute()
        {
            try
            {
                // A failed licence check returns quietly: nothing is logged, and the finally block
                // still runs with Vm null, so it has nothing to close.
                if (!_licSrv.CheckLic())
                {
                    return;
                }

                _log.Inf(START_OF_COMMAND_MESSAGE
                    + String.Format(VERSION_INFO, this.Version) + "\n");

                // Create View Model instance
                Vm = new RoadSlopeCalcVM();

                // On OK the view model has already saved the merged settings; a false result
                // skips the success message.
                if (_plSrv.ShowRoadSlopeCalc(Vm))
                {
                    _acEd.WriteMessage(SUCCESS_END_MESSAGE);
                }
                
                _log.Inf(END_OF_COMMAND_MESSAGE
                    + String.Format(VERSION_INFO, this.Version) + "\n");
            }
            catch (System.Exception ex)
            {
                // Vm can still be null here if the failure came before or during its construction,
                // so settings are saved only when an instance exists.
                if (Vm is not null)
                {
                    Vm.WriteSettings();
                }

                _log.Err(FAIL_MESSAGE + ex.Message + "\n");

                // The dialog shows a fixed text, and the exception message goes only to the log.
                _dialogSrv.ShowErr(
                    ErrorBoxTitle, "Failed to operate the command.");

                _acEd.WriteMessage(FAIL_MESSAGE);
            }
            finally
            {
                // Runs on every path, including the licence return, so any window still attached
                // to the view model is closed.
                CloseThisWindow();
            }
        }

        #endregion ------------------------------------------- Command methods

        #region RelayCommands -------------------------------------------------

        bool CanliFire(object p)
        {
            return true;
        }

        void OnliFire(object p)
        {
            try
            {
                CloseThisWindow();
            }
            catch (System.Exception ex)
            {
                // Vm is dereferenced without a null check here, so this handler assumes a view
                // model exists.
                _log.Err(Vm.GetDialogTitle() + FAIL_MESSAGE + ex.Message + "\n");
            }
        }

        bool CanCloseWind(object p)
        {
            return true;
        }
        void OnCloseWind(object p)
        {
            try
            {
                if (!TrySaveData())
                {
                    return;
                }

                // Saving goes to RoadSlopeCalc.json under the app data folder; TrySaveData always
                // returns true, so this write is always reached.
                _dataIO.Write(Vm.Settings, _cmdDataFilePath);

                CloseThisWindow();

            }
            catch (System.Exception ex)
            {
                _log.Err(FAIL_MESSAGE + ex.Message + "\n");

                _acEd.WriteMessage(FAIL_MESSAGE);
            }
        }
        bool TrySaveData()
        {
            return true;
        }
        #endregion --------------------------------------------- RelayCommands

        void CloseThisWindow()
        {
            // Both checks are needed: Vm is null before Execute creates it, and Window is null
            // until the view sets it.
            if (Vm != null && Vm.Window != null)
            {
                ((System.Windows.Window)Vm.Window).Close();
            }
        }
    }
}
