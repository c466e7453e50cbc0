/*
 * Backs a dialog that reads a DIS file of stations and a REG file of connections, then draws each
 * connection as a 3D polyline in the current drawing, offset from a point the user picks. The
 * constructor resolves three services and loads the window title, version and sizes from a JSON
 * settings file. It then builds the relay commands. The file commands store the chosen paths in
 * Settings. ExecuteCmd hides the dialog, runs Calculate and closes it. Calculate parses both files
 * into dictionaries and queues the drawing loop on the WPF dispatcher, which updates
 * ProgressBarText and ProgressBarValue as it runs. WriteSettings saves the window values back to
 * the same settings path.
 */
using AcSys = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcWnd = Autodesk.AutoCAD.Windows;
using AeccDb = Autodesk.Civil.DatabaseServices;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using SyroVel.Core.Results;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.DisAndRegToDrawing;
using SyroVel.Services;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Controls;
using SyroVel.PL.Models.ExportDisAndReg;

namespace SyroVel.PL.ViewModels
{
    public class DisAndRegToDrawingVM : BaseVM, ICommandInfo
    {
        #region Fields

        /// <summary>
        /// Supplies the document and database that Calculate uses for point picking and drawing.
        /// </summary>
        private readonly IC3DDataAccess _c3DSrv;
        private readonly IDialogService _dlgSrv;
        private readonly IDataIOService _ioSrv;
        /// <summary>
        /// Path of the JSON file read at construction and written by WriteSettings; it is assigned
        /// once, in the constructor.
        /// </summary>
        private readonly string _cmdSettingFilePath;

        #endregion

        #region Properties

        private string _title;
        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        private Version _version;
        public Version Version
        {
            get => _version;
            set => Set(ref _version, value);
        }

        private double _height;
        public double Height
        {
            get => _height;
            set => Set(ref _height, value);
        }

        private double _width;
        public double Width
        {
            get => _width;
            set => Set(ref _width, value);
        }

        private double _minHeight;
        public double MinHeight
        {
            get => _minHeight;
            set => Set(ref _minHeight, value);
        }

        private double _minWidth;
        public double MinWidth
        {
            get => _minWidth;
            set => Set(ref _minWidth, value);
        }

        // main models
        private DisAndRegToDrawingCollectionsM _collections;
        public DisAndRegToDrawingCollectionsM Collections
        {
            get => _collections;
            set => Set(ref _collections, value);
        }

        private DisAndRegToDrawingSettingsM _settings;
        public DisAndRegToDrawingSettingsM Settings
        {
            get => _settings;
            set => Set(ref _settings, value);
        }

        /// <summary>
        /// Percentage from 0 to 100, set by the drawing loop as each REG record is processed.
        /// </summary>
        private double _progressBarValue = 0;
        public double ProgressBarValue
        {
            get => _progressBarValue;
            set => Set(ref _progressBarValue, value);
        }

        /// <summary>
        /// Status text, overwritten by the start message, by the per-record counter and by the
        /// final total.
        /// </summary>
        private string _progressBarText = "Bereit.";
        public string ProgressBarText
        {
            get => _progressBarText;
            set => Set(ref _progressBarText, value);
        }
        #endregion

        #region CTOR

        /// <summary>
        /// The services and the settings path must be set before _uIInitBySettingsFile, because it
        /// reads through _ioSrv at _cmdSettingFilePath; the commands are built last.
        /// </summary>
        public DisAndRegToDrawingVM()
        {
            _c3DSrv = IoC.Resolve<IC3DDataAccess>();
            _dlgSrv = IoC.Resolve<IDialogService>();
            _ioSrv = IoC.Resolve<IDataIOService>();

            _cmdSettingFilePath = Paths.DisAndRegToDrawingCmdSettingsFilePath;

            _uIInitBySettingsFile();
            InitCommands();
        }
        #endregion

        #region Methods

        private void _uIInitBySettingsFile()
        {
            string filePath = _cmdSettingFilePath;
            // check if config file exists
            AppSettings settings = _ioSrv.ReadSettingsFile($@"{filePath}");
            if (settings != null)
            {
                Title = settings.Title;
                Version = settings.Version;
                Height = settings.Height;
                MinHeight = settings.MinHeight;
                Width = settings.Width;
                MinWidth = settings.MinWidth;
            }
            else
            {
                Title = "Fehler: DIS/REG -> Zeichnung";
                Version = new Version("0.0.0.0");
                Height = 100;
                MinHeight = 100;
                Width = 100;
                MinWidth = 100;
            }
        }
        #endregion

        #region RelayCommands

        public RelayCommand OpenRegFileCmd { get; private set; }

        public RelayCommand OpenDisFileCmd { get; private set; }

        public RelayCommand<object> ExecuteCmd { get; set; }

        public RelayCommand<object> CancelCmd { get; set; }

        /// <summary>
        /// Every can-execute predicate here returns true, so the bound controls stay enabled at all
        /// times.
        /// </summary>
        private void InitCommands()
        {
            OpenRegFileCmd = new RelayCommand(OnOpenRegFile, CanOpenRegFile);
            OpenDisFileCmd = new RelayCommand(OnOpenDisFile, CanOpenDisFile);
            ExecuteCmd = new RelayCommand<object>(OnExecute, CanExecute);
            CancelCmd = new RelayCommand<object>(OnCancel, CanCancel);
        }

        private void OnOpenRegFile()
        {
            // A null result leaves the stored REG path unchanged; any other string replaces it
            // without an existence check, which Calculate performs later.
            string regFilePath = _dlgSrv.OpenFileDialog("", "REG-Dateiauswahl", "Alle Dateien (*.*)|*.*");
            if (regFilePath != null)
            {
                Settings.RegFilePath = regFilePath;
            }
        }

        private bool CanOpenRegFile() => true;

        private void OnOpenDisFile()
        {
            string disFilePath = _dlgSrv.OpenFileDialog("", "DIS-Dateiauswahl", "Alle Dateien (*.*)|*.*");
            if (disFilePath != null)
            {
                Settings.DisFilePath = disFilePath;
            }
        }

        private bool CanOpenDisFile() => true;
        private void OnExecute(object arg)
        {
            // arg must be the dialog Window passed as the command parameter. Hiding it first lets
            // the user pick a point in the drawing. It is closed as soon as Calculate returns,
            // which is before the queued drawing work runs.
            Window wnd = (Window)arg;
            wnd.Hide();

            Calculate();

            wnd.Close();
        }

        /// <summary>
        /// Asks for an origin point, checks that both files exist and parses them. It then queues
        /// the drawing work on the WPF dispatcher, so that work runs after this method returns.
        /// </summary>
        private void Calculate()
        {
            Document dwg = _c3DSrv.GetDocument();
            Database db = _c3DSrv.GetDatabase();

            PromptPointResult pPtRes;
            // first point
            PromptPointOptions pPtOpts = new("\nNullpunkt wählen: ");
            pPtRes = dwg.Editor.GetPoint(pPtOpts);
            // Return if Cancelled
            if (pPtRes.Status == PromptStatus.Cancel)
                return;
            // Only a Cancel status ends early; any other status continues with whatever point
            // Value holds. ptX and yPt are added to every X and Y taken from the DIS file.
            double ptX = pPtRes.Value.X;
            double yPt = pPtRes.Value.Y;

            string regFilePath = Settings.RegFilePath;
            string disFilePath = Settings.DisFilePath;

            // The point is picked before the files are checked, so a missing file is reported only
            // after the pick; both checks show the same message.
            if (!File.Exists($@"{regFilePath}"))
            {
                _dlgSrv.ShowAlertDialog("Fehler", "Datei konnte nicht gefunden werden.");
                return;
            }
            if (!File.Exists($@"{disFilePath}"))
            {
                _dlgSrv.ShowAlertDialog("Fehler", "Datei konnte nicht gefunden werden.");
                return;
            }

            // read and store data from *.dis file in three-dimensional list
            string strPtr;
            // Each DIS line is keyed by the integer in its field 0, and the stored value is all of
            // its semicolon-separated fields, field 0 included. int.Parse throws on an empty or
            // non-integer first field, and Add throws on a repeated key.
            Dictionary<int, string[]> daySttns = new Dictionary<int, string[]>();
            StreamReader sr = new StreamReader($@"{disFilePath}");
            strPtr = sr.ReadLine();
            while (strPtr != null)
            {
                string[] res = strPtr.Split(';');
                int dblPtr = int.Parse(res[0]);
                daySttns.Add(dblPtr, res);
                strPtr = sr.ReadLine();
            }
            sr.Close();
            // read and store data from *.reg file in three-dimensional list
            Dictionary<int, string[]> dayLnes = new Dictionary<int, string[]>();
            // REG lines are stored the same way. Field 0 is the record key, fields 1 and 2 are the
            // DIS keys of the start and end stations, and field 3 is a type code.
            StreamReader sr1 = new StreamReader($@"{regFilePath}");
            strPtr = sr1.ReadLine();
            while (strPtr != null)
            {
                string[] res = strPtr.Split(';');
                int paKey = int.Parse(res[0]);
                dayLnes.Add(paKey, res);
                strPtr = sr1.ReadLine();
            }
            sr1.Close();
            strPtr = "";

            ProgressBarText = "Starte Prozess...";
            // The loop reads keys 1 to max, where max is the number of REG records, so the REG
            // keys must be exactly 1..max or the lookup throws KeyNotFoundException.
            int max = dayLnes.Count;

            // Runs later on the dispatcher thread and captures db, dwg, ptX, yPt and both
            // dictionaries.
            Action act = () =>
            {
                // start process
                for (int i = 1; i <= max; i++)
                {
                    string text = (string.Format("Verarbeite: " + i.ToString() + "/" + max.ToString()));
                    ProgressBarText = text;
                    // For record 3 of 12, the text shows 3/12 and the value is 25.
                    ProgressBarValue = ((double)i / max) * 100;

                    // The current-space record is fetched, and CreateTerrainsModel is called on
                    // it, once per REG record, before that record's polyline is created.
                    BlockTableRecord btr = db.GetBlockTableCurrentSpace();
                    db.CreateTerrainsModel(btr);

                    // Codes A, B, C and D all create the same polyline from the same fields. A
                    // record with any other code draws nothing but still counts towards the
                    // progress and the final total.
                    switch (dayLnes[i][3])
                    {
                        case "A":
                            {
                                _3DPolyline _3DPolyLine = btr.Create_3DPolyline(btr,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][2]) - Settings.MinRegHeight,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][2]) - Settings.MinRegHeight);
                                // Queues a graphics flush after each polyline so the display can
                                // update while the loop is still running.
                                db.TransactionManager.QueueForGraphicsFlush();
                                break;
                            }
                        case "B":
                            {
                                _3DPolyline _3DPolyline = btr.Create_3DPolyline(btr,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][2]) - Settings.MinRegHeight,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][2]) - Settings.MinRegHeight);
                                db.TransactionManager.QueueForGraphicsFlush();

                                break;
                            }
                        case "C":
                            {
                                _3DPolyline _3DPolyLine = btr.Create_3DPolyline(btr,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][2]) - Settings.MinRegHeight,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][2]) - Settings.MinRegHeight);
                                db.TransactionManager.QueueForGraphicsFlush();
                                break;
                            }
                        case "D":
                            {
                                _3DPolyline _3DPolyLine = btr.Create_3DPolyline(btr,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][1])][2]) - Settings.MinRegHeight,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][1]) + ptX,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][0]) + yPt,
                                    Convert.ToDouble(daySttns[int.Parse(dayLnes[i][2])][2]) - Settings.MinRegHeight);
                                db.TransactionManager.QueueForGraphicsFlush();
                                break;
                            }
                    }
                }

                // The total reported is max, the number of REG records, not the number of
                // polylines drawn.
                string message = (string.Format(max.ToString() + " Eigenschaften wurden erfolgreich verarbeitet!"));
                ProgressBarText = message;

                // Only the maximum model-space extent is passed to Zoom.
                var dbExtentMin = db.GetModelspaceMinExtents();
                var dbExtentMax = db.GetModelspaceMaxExtents();

                dwg.Editor.Zoom(dbExtentMax);
            };

            for (int i = 0; i < 20000000; i++) ;
            Window wnd = new();
            wnd.Close();

            // BeginInvoke returns at once, so Calculate finishes before any polyline exists.
            // Exceptions thrown in the loop surface on the dispatcher thread, not in OnExecute.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(act);
        }

        /// <summary>
        /// Returns false only when Collections.CompleteCount is zero; Collections must not be null.
        /// </summary>
        private bool IsSelectLeastOneFile()
        {
            if (Collections.CompleteCount == 0)
            {
                return false;
            }
            return true;
        }

        private bool CanExecute(object arg) => true;

        /// <summary>
        /// Closes the Window passed as the command parameter without drawing anything; arg must be
        /// a Window.
        /// </summary>
        private void OnCancel(object arg)
        {
            Window wnd = (Window)arg;

            wnd.Close();
        }

        private bool CanCancel(object arg) => true;

        /// <summary>
        /// Gets the Dialog Window Title from Settings.json file.
        /// </summary>
        /// <returns></returns>
        public string GetDialogTitle()
        {
            return Title;
        }

        /// <summary>
        /// Writes window title, version, window height, window width and 
        /// tooltips to json file.
        /// </summary>
        /// <returns></returns>
        public void WriteSettings()
        {
            // Packs the current window values into a settings record with no tooltips and exports
            // it as JSON to the path read at startup, so the next dialog opens with these sizes.
            Settings updateWndProps = new(
                 title: Title,
                 version: Version,
                 windowHeight: Height,
                 windowWidth: Width,
                 toolTips: null,
                 minHeight: MinHeight,
                 minWidth: MinWidth);
            _ioSrv.ExportJson(updateWndProps, $@"{_cmdSettingFilePath}");
        }
        #endregion
    }
}
