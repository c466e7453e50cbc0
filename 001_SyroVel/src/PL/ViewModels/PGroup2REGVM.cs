/*
 * Exports the COGO points of the checked Civil 3D point groups to a comma-separated text file and
 * hosts the dialog that drives the export. The constructor builds the commands, fixes the settings
 * file path in the app data folder, then loads or creates settings and refills their point-group
 * list from the active drawing. ExecuteCommand checks the selection, asks before overwriting,
 * gathers rows from FillList for each checked group, writes them and closes the dialog. FillList
 * reads each group inside a transaction that it aborts, and on error logs it and returns the rows
 * gathered so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.PGroup2REGM;
using SyroVel.Utils;

namespace SyroVel.PL.ViewModels
{
/// <summary>
/// Handles the main dialog for the PGroup2REG command
    /// </summary>
    public class PGroup2REGVM : BaseDialogVM, ICommandInfo
    {
        #region Fields

        /// <summary>
        /// Appended to SD.APP_NAME to form the initial Title.
        /// </summary>
        private const string CommandHelpTitle = " -  C3DIL Export Civil3D COGO Points to REG (Point) File";
        private const string CommandHelpRelativePath = "Civil3DIL.PL/Help/helpCmdPGroup2Reg.rtf";
        private const string SettingsFileName = "PGroup2RegSettings.data";
        /// <summary>
        /// The {0} placeholder in this and the next message is filled with the caught exception's
        /// message.
        /// </summary>
        private const string ExportErrorMessage = "Failed to execute Group to Reg: {0}";
        private const string ExportToFileErrorMessage = "Failed to execute Group to File: {0}";
        private const string NoGroupSelectedText = "No Points Groups were selected. Please select points groups";
        private const string NoGroupSelectedCaption = "No Points Groups were selected.";
        /// <summary>
        /// {0} is the number of rows written and {1} is the output path.
        /// </summary>
        private const string PointsWrittenSuccessMessage = "{0} points were written to file: {1}";
        private const string PointsWrittenText = "points were written";

        /// <summary>
        /// Backing field for Settings; InitializeSettings replaces it, so bindings see a new
        /// instance rather than in-place edits.
        /// </summary>
        private PGroup2REGM settings;
        private bool isHelpEnabled;

        #endregion

        #region Properties

        public string Title
        {
            get => title;
            set
            {
                SetProperty(ref title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public Version Version
        {
            get => version;
            set
            {
                SetProperty(ref version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get => height;
            set
            {
                SetProperty(ref height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get => width;
            set
            {
                SetProperty(ref width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight
        {
            get => minHeight;
            set
            {
                SetProperty(ref minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth
        {
            get => minWidth;
            set
            {
                SetProperty(ref minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public PGroup2REGM Settings
        {
            get => settings;
            set
            {
                SetProperty(ref settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        public bool IsHelpEnabled
        {
            get => isHelpEnabled;
            set
            {
                SetProperty(ref isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }

        private string title = SD.APP_NAME + CommandHelpTitle;
        private Version version = new Version(2024, 1, 1);
        /// <summary>
        /// Initial and minimum dialog sizes in device-independent units, exposed through the size
        /// properties above for binding.
        /// </summary>
        private double height = 480f;
        private double width = 800f;
        private double minHeight = 480f;
        private double minWidth = 400f;

        /// <summary>
        /// Set once in the constructor and used for both reading and writing settings.
        /// </summary>
        private readonly string settingsFilePath;

        #endregion

        #region Commands

        public RelayCommand<object> BrowseBtnCmd { get; private set; }

        public RelayCommand<object> ExecuteCmd { get; set; }

        public RelayCommand<object> CancelCmd { get; set; }

        public override RelayCommand<object> HelpCmd { get; set; }

        public override RelayCommand<object> UrlOpenCmd { get; set; }

        #endregion Commands

        /// <summary>
        /// The settings path must be assigned before InitializeSettings, which reads it or writes
        /// defaults to it; the window title uses Title and Version, which come from field
        /// initializers.
        /// </summary>
        public PGroup2REGVM()
        {
            InitCommands();
            settingsFilePath = Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName) ?? "";
            WindowTitle = this.GetDialogTitle();
            InitializeSettings();
            IsHelpEnabled = false;
        }

        private void InitCommands()
        {
            ExecuteCmd = new RelayCommand<object>(ExecuteCommand, CanExecuteCommand);
            CancelCmd = new RelayCommand<object>(CancelCommand, CanCancelCommand);
            BrowseBtnCmd = new RelayCommand<object>(BrowseCommand, CanBrowseCommand);
            HelpCmd = new RelayCommand<object>(HelpCommand, CanHelpCommand);
        }

        /// <summary>
        /// Closes the dialog with OK only after the file is written; any exception is logged and
        /// leaves the dialog open.
        /// </summary>
        private void ExecuteCommand(object? a)
        {
            try
            {
                // Check selected points groups
                if (!Settings.PointsGroups.Any(p => p.IsChecked == true))
                {
                    _dlgSrv.ShowMsg(NoGroupSelectedText, NoGroupSelectedCaption);
                    return;
                }

                // Overwrite Reg file?
                if (File.Exists(Settings.RegFilePath) && System.Windows.MessageBox.Show("File: " + Settings.RegFilePath + "\r\n\r\nalready exists. Do you want to overwrite it?",
                    "File Exsits", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // Rows are collected in memory first, so the file is written in one pass after all
                // groups are read.
                List<String> list = new List<string>(); // string list to hold file rows

                // Rows are concatenated in group order with no de-duplication, so a point that
                // belongs to two checked groups appears twice.
                foreach (var g in Settings.PointsGroups)
                {
                    if (g.IsChecked)
                    {
                        List<string> tmpList = FillList(g.Title, Settings.IsZ0, Settings.SelectedXYPrecision, Settings.SelectedZPrecision);
                        if (tmpList.Count != 0)
                        {
                            list.AddRange(tmpList);
                        }
                    }
                }

                // The StreamWriter constructor creates the file or truncates an existing one,
                // which is why overwriting is confirmed above.
                using (StreamWriter myStream = new StreamWriter(Settings.RegFilePath))
                {
                    list.ForEach(p => myStream.WriteLine(p));
                }

                // The reported count is the number of rows, which excludes points skipped by the Z
                // filter.
                _dlgSrv.ShowMsg(PointsWrittenText, string.Format(PointsWrittenSuccessMessage, list.Count, Settings.RegFilePath));
                this.DialogResult = DialogResult.OK; // close dialog success
                ((System.Windows.Window)this.Window).Close();
            }
            catch (Exception x)
            {
                // Only logged; the user sees no message box for this failure.
                _logSrv.Err(String.Format(ExportErrorMessage, x.Message) + Environment.NewLine);
            }
        }

        private bool CanExecuteCommand(object? a)
        {
            bool retVal = true;

            if (Settings.PointsGroups.Where(p => p.IsChecked == true) == null)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Sets Cancel before closing so the caller can tell this path from a successful export.
        /// </summary>
        private void CancelCommand(object? a)
        {
            this.DialogResult = DialogResult.Cancel;
            ((System.Windows.Window)this.Window).Close();
        }

        private bool CanCancelCommand(object? a)
        {
            return true;
        }

        private void BrowseCommand(object? a)
        {
            // The dialog opens in the folder of the current output path with its file name
            // preselected.
            string fpath = _dlgSrv.SaveFileDialog_1(
                new List<string>() { Constants.Files.Filter.RegPoint }, 
                Path.GetDirectoryName(Settings.RegFilePath)!, 
                Path.GetFileName(Settings.RegFilePath), 
                Window);

            // An empty result leaves the current path unchanged.
            if (!string.IsNullOrEmpty(fpath))
            {
                // A name typed without an extension, such as "pts", gets the REG extension
                // constant appended; a name with any other extension is kept as typed.
                if(!Path.HasExtension(fpath))
                {
                    fpath = fpath + Constants.Extensions.Reg;
                }
                Settings.RegFilePath = fpath;
            }
        }

        private bool CanBrowseCommand(object? a)
        {
            return true;
        }

        private void HelpCommand(object? a)
        {
            try
            {   
                // A failure anywhere here is logged and also shown to the user as a warning.
                var helpFilePath = _ioSrv.GetHelpCmdRtfFile(CommandHelpRelativePath);
                var helpCmdDataCtx = new HelpCmdVM(helpFilePath);
                helpCmdDataCtx.Title = Constants.aboutTitle + GetDialogTitle();
                _plSrv.ShowHelpCmd(helpCmdDataCtx);
            }
            catch (Exception x)
            {
                _logSrv.Err(x.Message + Environment.NewLine);
                _dlgSrv.ShowWrn(GetDialogTitle() + Constants.aboutTitle, x.Message ?? "");
            }
        }

        private bool CanHelpCommand(object? a)
        {
            return true;
        }

        #region Interface Implementation

        /// <summary>
        /// With the defaults this gives the Title followed by " - V2024.1.1".
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title} - V{Version}";
        }


        /// <summary>
        /// Serializes the current Settings to the app data file, overwriting what is there.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, settingsFilePath);
        }

        //------------------------------------------------------------------------------------------
        // private methods
        //------------------------------------------------------------------------------------------
        private void InitializeSettings()
        {
            // On first run defaults are written to disk immediately, so later runs take the
            // file-reading branch.
            Settings = new PGroup2REGM();

            if (new FileInfo(settingsFilePath).Exists)
            {
                Settings = new PGroup2REGM(); // create new instance
                _ioSrv.Read<PGroup2REGM>(settingsFilePath);
                Settings = _ioSrv.Read<PGroup2REGM>(settingsFilePath); // set settings from file
            }
            else 
            {
                Settings = PGroup2REGM.GetDefaults();
                WriteSettings();
            }
            // Saved group entries are discarded even when loaded from file, so the list always
            // reflects the active drawing's point groups.
            Settings.PointsGroups.Clear();

            // Builds the group list from the current drawing using the loaded settings, then keeps
            // only its PointsGroups.
            PGroup2REGM tempPGroup2REG = PGroup2REGM.GetCurrentPGroup2REGData(Settings);
            Settings.PointsGroups = tempPGroup2REG.PointsGroups;
        }
        #endregion   //Interface Impelemented Methods

        #region other Methods

        /// <summary>
        /// Returns an empty list for an unknown or empty group or on any error, so a failing group
        /// adds no rows while the others still export.
        /// </summary>
        List<String> FillList(string name, bool isZ0, string strXY, string strZ)
        {
            var lst = new List<String>();

            try
            {
                using (var trans = _c3dSrv.StartTransaction(out bool isNewTransaction))
                {
                    CivilDocument cDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

                    ObjectId MyPointGroupid = ObjectId.Null;

                    // Looks the group up by name, so the name must match the drawing's group name.
                    MyPointGroupid = cDoc.PointGroups[name];

                    if (MyPointGroupid != ObjectId.Null) //if we match against more than 1 group this could be null
                    {
                        PointGroup myGroup = MyPointGroupid.GetObject(OpenMode.ForRead) as PointGroup;
                        if (myGroup == null)
                            return lst;
                        uint[] myPointNumbers = myGroup.GetPointNumbers();

                        // Returning here still disposes the transaction through the using block.
                        if (myPointNumbers.Count() <= 0)//no points
                            return lst;

                        for (uint i = 0; i < myPointNumbers.Count(); i++)
                        {
                            // Each point number is resolved to its object id before being opened
                            // read-only in the same transaction.
                            var PointId = cDoc.CogoPoints.GetPointByPointNumber(myPointNumbers[i]);

                            var MyPoint = (CogoPoint)trans.GetObject(PointId, OpenMode.ForRead);

                            bool isGood = true;

                            // With isZ0 set, only points whose elevation is exactly 0 are skipped;
                            // points with very small non-zero Z are kept.
                            if (isZ0)
                            {
                                if (MyPoint.Location.Z == 0) //only z=0 please ignore these
                                {
                                    isGood = false;
                                }
                            }

                            if (isGood)
                            {
                                string shortNumber = MyPoint.PointNumber.ToString(); //fill string with front zeros

                                // Point 12345 becomes "345" while point 42 stays "42", so numbers
                                // above 999 can repeat in the output.
                                if (shortNumber.Length > 3) //
                                {
                                    shortNumber = shortNumber.Substring(shortNumber.Length - 3, 3); //just use last 3 chars
                                }

                                // Per the existing comments, the number is left zero-filled to
                                // width 5 and the coordinates are formatted to width 10 with the
                                // chosen XY and Z precisions.
                                string fmt1 = Precisionstring(5, "0", shortNumber); //left zero fill 5 

                                // A row is the formatted number, a comma and eight spaces, then X
                                // and Y, then Z.
                                string fullString = fmt1 + ",        " + Precisionstring(10, strXY, MyPoint.Location.X, MyPoint.Location.Y)  // left zero fill numbers and 2/3 decimels etc.
                                          + Precisionstring(10, strZ, MyPoint.Location.Z);

                                lst.Add(fullString);
                            }
                        }
                    }
                    // Nothing is modified, so the transaction is aborted rather than committed.
                    trans.Abort();
                }
            }
            catch (Exception x)
            {
                // The exception is logged and the caller receives the rows collected before the
                // failure.
                _logSrv.Err(String.Format(ExportToFileErrorMessage, x.Message) + Environment.NewLine);

            }
            return lst;
        }
        #endregion //other Methods
    }
}
