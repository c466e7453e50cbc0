/*
 * Backs a dialog in which the user picks input .reg and/or .dis files and output .txt and/or .flt
 * files, then saves those choices and runs the conversion. The constructor binds to the active
 * drawing, builds the button commands and loads the settings (from the settings file, or defaults
 * that are written straight away), then calls SetAutomaticOpen. Each browse command updates its
 * partner path: a chosen .reg pulls in a same-named .dis if one exists and vice versa, and a
 * chosen .txt output sets the .flt path to the same name and vice versa. Execute checks that an
 * input flag and an output flag are both set, writes the settings, runs DisAndRegConverterBL with
 * this view model, and closes with OK. Cancel closes with Cancel.
 */
using SyroVel.C3DData.BusinessLogic;
using SyroVel.PL.Core;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.DisAndRegConverter;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using SyroVel.PL.Models.Templates;
using SyroVel.C3DData.Commands;
using SyroVel.PL.Models.DisAndRegToSurface;
using SyroVel.PL.Codes;

namespace SyroVel.PL.ViewModels
{
    public class DisAndRegConverterVM : BaseDialogVM, ICommandInfo
    {
        #region Private Members

        /// <summary>
        /// Document, database and editor are taken once in the constructor, so the dialog stays
        /// tied to the drawing that was active when it was created.
        /// </summary>
        private readonly Document _Document;
        private readonly Database _Database;
        private readonly Editor _Editor;
        private string _Title;
        private Version _Version;
        /// <summary>
        /// Initial size equals the minimum size, so the window opens at its smallest allowed size
        /// of 700 by 600.
        /// </summary>
        private double _Height = 600d;
        private double _Width = 700d;
        private double _MinHeight = 600d;
        private double _MinWidth = 700d;
        private DisAndRegConverterM _Settings;

        private RelayCommand<object> _CancelCmd;
        private RelayCommand<object> _ExecuteCmd;
        private RelayCommand _OpenRegFileCmd;
        private RelayCommand _OpenDisFileCmd;
        private RelayCommand _OpenTxtFileCmd;
        private RelayCommand _OpenFltFileCmd;

        #endregion Private Members

        #region Public Properties

        public string Title
        {
            get => _Title;
            set
            {
                SetProperty(ref _Title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Set and write the settings
        /// </summary>
        /// <param name="templateSettingsM"></param>
        public void WriteSettings(TemplatesSettingsM templateSettingsM)
        {
            // Writes template settings to CmdSettingFilePath, a different path from the one the
            // parameterless WriteSettings uses for this dialog's own settings.
            _ioSrv.Write(templateSettingsM, CmdSettingFilePath);
        }

        public Version Version
        {
            get => _Version;
            set
            {
                SetProperty(ref _Version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get { return _Height; }
            set { SetProperty(ref _Height, value); OnPropertyChanged(nameof(Height)); }
        }

        public double Width
        {
            get { return _Width; }
            set { SetProperty(ref _Width, value); OnPropertyChanged(nameof(Width)); }
        }

        public double MinHeight
        {
            get { return _MinHeight; }
            set { SetProperty(ref _MinHeight, value); OnPropertyChanged(nameof(MinHeight)); }
        }

        public double MinWidth
        {
            get { return _MinWidth; }
            set { SetProperty(ref _MinWidth, value); OnPropertyChanged(nameof(MinWidth)); }
        }

        #endregion Public Properties

        #region Constructor

        public DisAndRegConverterVM()
        {
            _Document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            _Database = _Document.Database;
            _Editor = _Document.Editor;
            // Commands are built before the settings are read. Their handlers touch Settings only
            // when invoked, and ReadSettings always assigns it before the constructor returns.
            Init_ICmds();
            ReadSettings();
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Settings fot the window
        /// </summary>
        public DisAndRegConverterM Settings
        {
            get { return _Settings; }
            set { SetProperty(ref _Settings, value); OnPropertyChanged(nameof(Settings)); }
        }
        #endregion Public Properties

        #region Functions

        /// <summary>
        /// Initializes all the commands used for buttons in the window
        /// </summary>
        private void Init_ICmds()
        {
            // Cancel and Execute take a binding parameter, while the four browse commands take
            // none. Every CanExecute returns true, so all buttons stay enabled.
            CancelCmd = new RelayCommand<object>(CancelCmd_Command, CancelCmd_CanExecute);

            ExecuteCmd = new RelayCommand<object>(ExecuteCmd_Command, ExecuteCmd_CanExecute);

            OpenRegFileCmd = new RelayCommand(OpenRegFileCmd_Command, OpenRegFileCmd_CanExecute);

            OpenDisFileCmd = new RelayCommand(OpenDisFileCmd_Command, OpenDisFileCmd_CanExecute);

            OpenTxtFileCmd = new RelayCommand(OpenTxtFileCmd_Command, OpenTxtFileCmd_CanExecute);

            OpenFltFileCmd = new RelayCommand(OpenFltFileCmd_Command, OpenFltFileCmd_CanExecute);
        }

        #endregion Functions

        #region Commands

        #region Properties

        public RelayCommand<object> CancelCmd { get => _CancelCmd; set => _CancelCmd = value; }
        public RelayCommand<object> ExecuteCmd { get => _ExecuteCmd; set => _ExecuteCmd = value; }
        public RelayCommand OpenRegFileCmd { get => _OpenRegFileCmd; set => _OpenRegFileCmd = value; }
        public RelayCommand OpenDisFileCmd { get => _OpenDisFileCmd; set => _OpenDisFileCmd = value; }
        public RelayCommand OpenTxtFileCmd { get => _OpenTxtFileCmd; set => _OpenTxtFileCmd = value; }
        public RelayCommand OpenFltFileCmd { get => _OpenFltFileCmd; set => _OpenFltFileCmd = value; }

        #endregion Properties

        #region RelayCommand Handlers

        #region ExecuteCmd_

        /// <summary>
        /// Executed Command
        /// Writes the settings to the file and closes the window after returns correct DialogResult
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteCmd_Command(object obj)
        {
            // On failed validation nothing is written or run and the window stays open.
            if (!CheckSettings())
                return;
            // Settings are saved before the conversion runs, so the user's choices are already on
            // disk if the conversion throws.
            WriteSettings();

            //Execute
            var disAndRegConverterBL = new DisAndRegConverterBL(this);

            // The business logic receives this whole view model rather than a copy of the
            // settings.
            disAndRegConverterBL.SetDisAndRegToSurfaceData();
            // DialogResult is set before Close so that the code that opened the dialog sees OK.
            DialogResult = DialogResult.OK;
            ((System.Windows.Window)Window).Close();
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool ExecuteCmd_CanExecute(object obj)
        {
            // Always enabled; the real gatekeeping happens in CheckSettings when the command runs.
            return true;
        }

        #endregion ExecuteCmd_

        #region CancelCmd_ - esc

        /// <summary>
        /// Closes the window and returns the correct DialogResult
        /// </summary>
        /// <param name="obj"></param>
        private void CancelCmd_Command(object obj)
        {
            // Cancel writes no settings, so path changes made in this session are not saved.
            DialogResult = DialogResult.Cancel;
            ((System.Windows.Window)Window).Close();
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CancelCmd_CanExecute(object obj)
        {
            return true;
        }

        #endregion CancelCmd_ - esc

        #region OpenRegFile_

        /// <summary>
        /// Opens the dialog for choosing the .reg file
        /// </summary>
        private void OpenRegFileCmd_Command()
        {
            // The filter uses the "description|pattern" format of file dialogs.
            List<string> filters = new() { "Registračna datoteka (*.reg)|*.reg" };
            // The current path is passed as the dialog's starting point.
            string initFilePath = Settings.RegFilePath;
            var filePath_ = _dlgSrv.OpenFileDialog_1(filters, initFilePath, Window);

            // An empty result means no file was chosen.
            if (!string.IsNullOrEmpty(filePath_))
            {
                Settings.RegFilePath = filePath_;
                if (!Settings.IsRegFile) Settings.IsRegFile = true;
                if (File.Exists(filePath_))
                {
                    FileInfo fileInfo = new(filePath_);
                    var filesCount = fileInfo.Directory.GetFiles().Length;

                    //automatically set the matching .dis file if there is any
                    string disFilePathTemp = Path.ChangeExtension(filePath_, ".dis");
                    // For example, choosing C:\data\site.reg sets DisFilePath to C:\data\site.dis
                    // if that file exists. Only the path is replaced; IsDisFile is not switched on
                    // here.
                    if (File.Exists(disFilePathTemp))
                        Settings.DisFilePath = disFilePathTemp;
                }
            }
            else
            {
                // If nothing was chosen, the flag is cleared only when no earlier path remains, so
                // a previous selection survives a cancelled dialog.
                if (string.IsNullOrEmpty(Settings.RegFilePath)) Settings.IsRegFile = false;
            }
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <returns></returns>
        private bool OpenRegFileCmd_CanExecute()
        {
            return true;
        }

        #endregion OpenRegFile_

        #region OpenDisFile_

        /// <summary>
        /// Opens the dialog for choosing the .dis file
        /// </summary>
        private void OpenDisFileCmd_Command()
        {
            List<string> filters = new() { "Koordinatna točka (*.dis)|*.dis" };
            string initFilePath = Settings.DisFilePath;
            var filePath_ = _dlgSrv.OpenFileDialog_1(filters, initFilePath, Window);

            if (!string.IsNullOrEmpty(filePath_))
            {
                Settings.DisFilePath = filePath_;
                if (!Settings.IsDisFile) Settings.IsDisFile = true;
                if (File.Exists(filePath_))
                {
                    FileInfo fileInfo = new(filePath_);
                    var filesCount = fileInfo.Directory.GetFiles().Length;

                    //automatically set the matching .reg file if there is any
                    string regFilePathTemp = Path.ChangeExtension(filePath_, ".reg");
                    // Mirror of the .reg case: site.dis pulls in site.reg from the same folder
                    // when it exists, without setting IsRegFile.
                    if (File.Exists(regFilePathTemp))
                        Settings.RegFilePath = regFilePathTemp;
                }
            }
            else
            {
                // Same rule as for .reg: a cancelled dialog keeps an existing path and its flag.
                if (string.IsNullOrEmpty(Settings.DisFilePath)) Settings.IsDisFile= false;
            }
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <returns></returns>
        private bool OpenDisFileCmd_CanExecute()
        {
            return true;
        }

        #endregion OpenDisFile_

        #region OpenTxtFile_

        /// <summary>
        /// Opens the dialog for choosing the output .txt file
        /// </summary>
        private void OpenTxtFileCmd_Command()
        {
            List<string> filters = new() { "Txt datoteka (*.txt)|*.txt" };
            // The suggested name and folder come from the .reg path; for example, C:\data\site.reg
            // suggests site.txt in C:\data.
            var defaultFileName = Path.GetFileName(Path.ChangeExtension(Settings.RegFilePath, ".txt"));
            var filePath_ = _dlgSrv.SaveFileDialog_1(filters, Path.GetDirectoryName(Settings.RegFilePath), defaultFileName, Window);

            if (!string.IsNullOrEmpty(filePath_))
            {
                Settings.TxtFilePath = filePath_;
                if (!Settings.IsTxtFile) Settings.IsTxtFile = true;

                // For example, D:\out\site.txt sets FltFilePath to D:\out\site.flt. This is done
                // unconditionally because it is an output path, and IsFltFile is left as it was.
                string fltPath = Path.ChangeExtension(filePath_, ".flt");
                Settings.FltFilePath = fltPath;
            }
            else
            {
                // Unlike the input browsers, cancelling here clears IsTxtFile even when a path is
                // already stored.
                Settings.IsTxtFile = false;
            }
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <returns></returns>
        private bool OpenTxtFileCmd_CanExecute()
        {
            return true;
        }

        #endregion OpenTxtFile_

        #region OpenFltFile_

        /// <summary>
        /// Opens the dialog for choosing the output .flt file
        /// </summary>
        private void OpenFltFileCmd_Command()
        {
            List<string> filters = new() { "FLT (*.flt)|*.flt" };
            // The .flt suggestion is derived from the .dis path, while the .txt suggestion uses
            // the .reg path.
            var defaultFileName = Path.GetFileName(Path.ChangeExtension(Settings.DisFilePath, ".flt"));

            var filePath_ = _dlgSrv.SaveFileDialog_1(filters, Path.GetDirectoryName(Settings.DisFilePath), defaultFileName, Window);

            if (!string.IsNullOrEmpty(filePath_))
            {
                Settings.FltFilePath = filePath_;
                if (!Settings.IsFltFile) Settings.IsFltFile = true;

                string txtPath = Path.ChangeExtension(filePath_, ".txt");
                // Keeps both outputs under the same base name, mirroring the .txt browser.
                Settings.TxtFilePath = txtPath;
            }
            else
            {
                // Cancelling clears the flag even if FltFilePath is set.
                Settings.IsFltFile = false;
            }
        }

        /// <summary>
        /// Indicates if this button can execute
        /// </summary>
        /// <returns></returns>
        private bool OpenFltFileCmd_CanExecute()
        {
            return true;
        }

        #endregion OpenFltFile_

        #endregion RelayCommand Handlers

        #endregion Commands

        public void WriteSettings()
        {
            // Saves to the same path that ReadSettings loads from, so the next dialog opens with
            // these values.
            _ioSrv.Write<DisAndRegConverterM>(Settings, DisAndRegConverterCMD._cmdSettingFilePath);
        }

        private void ReadSettings()
        {
            var fi = new FileInfo(DisAndRegConverterCMD._cmdSettingFilePath);

            // When no settings file exists, defaults are created and written at once, so later
            // openings take the read branch.
            if (fi.Exists)
            {
                // The file is read as DisAndRegConverterM, the type WriteSettings writes.
                Settings = _ioSrv.Read<DisAndRegConverterM>(DisAndRegConverterCMD._cmdSettingFilePath);
            }
            else
            {
                Settings = DisAndRegConverterM.GetDefaults();
                WriteSettings();
            }
            // Runs on both branches, after Settings has been assigned.
            Settings.SetAutomaticOpen();
        }

        private bool CheckSettings()
        {
            // Warning titles combine SD.APP_NAME with the window title.
            var msgTitle = SD.APP_NAME + " - " + Title;
            // At least one input must be selected. Only the flags are checked here, not whether
            // the paths are set or the files exist.
            if ((!Settings.IsRegFile) && (!Settings.IsDisFile))
            {
                _dlgSrv.ShowWrn(msgTitle, "Ni vhodne datoteke izobraženja!");
                return false;
            }

            // At least one output must be selected; as with the inputs, the paths themselves are
            // not checked.
            if ((!Settings.IsTxtFile) && (!Settings.IsFltFile))
            {
                _dlgSrv.ShowWrn(msgTitle, "Pot zapisa povezave in/ali izobraženja ni ustrezne!");
                return false;
            }
            return true;
        }
    }
}
