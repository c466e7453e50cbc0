using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using CommunityToolkit.Mvvm.Input;
using SyroVel.C3DData.BusinessLogic;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.ExportDisAndReg;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// The make DIS dialog: lines picked in the drawing (polylines, 2D/3D polylines, feature lines)
    /// are written to a .dis file by the DIS writer of the DIS/REG export, ExportDisRegBL.
    /// </summary>
    public class MakeDisVM : BaseDialogVM, ICommandInfo
    {
        private const string SettingsFileName = "MakeDisSettings.data";
        private const string SelectLinesMessage = "Select the lines of the DIS file:";
        private const string LineEntityTypes = "LWPOLYLINE,POLYLINE,AECC_FEATURE_LINE";
        private readonly string _settingsFile = Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName);

        private string _title = SD.APP_NAME + AppPath.MakeDis07Name;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); }
        }

        private Version _version = new Version(2024, 1, 1);
        public Version Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); }
        }

        private double _height = 400;
        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); }
        }

        private double _width = 600;
        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); }
        }

        /// <summary>
        /// The DIS file: IsDisFile is on and IsRegFile off, so the writer writes the DIS file only.
        /// </summary>
        private ExportDisAndRegSettingsM _settings;
        public ExportDisAndRegSettingsM Settings
        {
            get { return _settings; }
            set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); }
        }

        /// <summary>
        /// The picked lines, each with its elevation range.
        /// </summary>
        public ExportDisAndRegCollectionsM Collections { get; } = new() { SurfaceColl = new ObservableCollection<SurfaceM>() };

        public RelayCommand<object> SelectLinesCmd { get; }
        public RelayCommand<object> SaveDisFileCmd { get; }
        public RelayCommand<object> ExecuteCmd { get; }
        public RelayCommand<object> CancelCmd { get; }

        public MakeDisVM()
        {
            SelectLinesCmd = new RelayCommand<object>(SelectLines);
            SaveDisFileCmd = new RelayCommand<object>(SaveDisFile);
            ExecuteCmd = new RelayCommand<object>(Execute);
            CancelCmd = new RelayCommand<object>(a => { DialogResult = DialogResult.Cancel; Window?.Close(); });
            WindowTitle = GetDialogTitle();
            ReadSettings();
        }

        /// <summary>
        /// The dialog is closed while the lines are picked, then shown again with them.
        /// </summary>
        private void SelectLines(object a)
        {
            Window?.Close();
            Editor ed = _c3dSrv.GetDocument().Editor;
            var filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, LineEntityTypes) });
            PromptSelectionResult res = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = SelectLinesMessage }, filter);
            if (res.Status == PromptStatus.OK)
            {
                Transaction t = _c3dSrv.GetTransaction(out bool own);
                foreach (ObjectId id in res.Value.GetObjectIds())
                {
                    var e = (Entity)t.GetObject(id, OpenMode.ForRead);
                    Extents3d ext = e.GeometricExtents;
                    Collections.SurfaceColl.Add(new SurfaceM(id, $"{e.GetType().Name} {e.Handle}", 0, ext.MinPoint.Z, ext.MaxPoint.Z, true));
                }
                if (own) { t.Commit(); t.Dispose(); }
            }
            _plSrv.ShowMakeDis(this);
        }

        private void SaveDisFile(object a)
        {
            string path = _dlgSrv.SaveFileDialogByPath_1(new List<string> { Constants.AFilterSpatialInfo.Dis }, Settings.DisFilePath, Window);
            if (!string.IsNullOrEmpty(path)) Settings.DisFilePath = path;
        }

        /// <summary>
        /// Writes the DIS file and closes with OK; without a line or a file the dialog stays open.
        /// </summary>
        private void Execute(object a)
        {
            if (Collections.SurfaceColl.Count == 0)
            {
                _dlgSrv.ShowWrn(GetDialogTitle(), "Select at least one line!");
                return;
            }
            if (string.IsNullOrEmpty(Settings.DisFilePath))
            {
                _dlgSrv.ShowWrn(GetDialogTitle(), "Choose the DIS file!");
                return;
            }
            Settings.IsRegFile = false;
            Settings.IsDisFile = true;
            new ExportDisRegBL().SetExportDisRegData(Settings, Collections);
            DialogResult = DialogResult.OK;
            Window?.Close();
        }

        /// <summary>
        /// On the first run the defaults are written: a DIS file in the documents folder.
        /// </summary>
        private void ReadSettings()
        {
            if (File.Exists(_settingsFile))
            {
                Settings = _ioSrv.Read<ExportDisAndRegSettingsM>(_settingsFile);
            }
            else
            {
                Settings = new ExportDisAndRegSettingsM { IsDisFile = true, DisFilePath = PathUtils.DefaultFilePath(Constants.AFilterSpatialInfo.DisExt) };
                WriteSettings();
            }
        }

        public override string GetDialogTitle()
        {
            return $"{Title} {Version}";
        }

        public void WriteSettings()
        {
            _ioSrv.Write(Settings, _settingsFile);
        }
    }
}
