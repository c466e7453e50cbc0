using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.PointsByAOE;
using SyroVel.Utils;
using System;
using System.IO;
using System.Windows.Forms;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// The points by AOE dialog: its settings, read when it opens and written by the command, and
    /// OK / Cancel. What the command computes is told by no file, so nothing is computed here.
    /// </summary>
    public class PointsByAOEVM : BaseDialogVM, ICommandInfo
    {
        private const string _titleDialog = " - Points By AOE";

        /// <summary>
        /// The command's settings file: AppDataC3DILDir\Data\Settings\PointsByAOESettings.data.
        /// </summary>
        private readonly string _settingsFile = Path.Combine(AppPath.AppDataC3DILDir, MSG.KDataFiles, MSG.KPLCommandsSettingsDir, MSG.KPointsByAOEFile);

        private string _title = SD.APP_NAME + _titleDialog;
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

        private PointsByAOESettingsM? _settings;
        public PointsByAOESettingsM? Settings
        {
            get { return _settings; }
            set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); }
        }

        public RelayCommand<object> ExecuteCmd { get; }
        public RelayCommand<object> CancelCmd { get; }

        public PointsByAOEVM()
        {
            ExecuteCmd = new RelayCommand<object>(a => CloseWith(DialogResult.OK));
            CancelCmd = new RelayCommand<object>(a => CloseWith(DialogResult.Cancel));
            WindowTitle = GetDialogTitle();
            ReadSettings();
        }

        private void CloseWith(DialogResult result)
        {
            DialogResult = result;
            Window?.Close();
        }

        /// <summary>
        /// On the first run the defaults are written, so the file is there from then on.
        /// </summary>
        private void ReadSettings()
        {
            if (File.Exists(_settingsFile))
            {
                Settings = _ioSrv.Read<PointsByAOESettingsM>(_settingsFile);
            }
            else
            {
                Settings = PointsByAOESettingsM.GetDefaults();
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
