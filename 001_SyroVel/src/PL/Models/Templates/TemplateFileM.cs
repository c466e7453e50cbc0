/*
 * Model for one template file entry from the templates list. Newtonsoft serializes name, version,
 * CloudVersion and description, and skips the UI-only members marked JsonIgnore. Version strings
 * are parsed as dotted dates. IsNewestFile compares the local date with the cloud date, and
 * IsNeedUpdate combines that result with a check that the file exists in the app-data templates
 * folder. Two DataGrid commands act on a row: one downloads the file and saves settings through
 * the grid's TemplatesVM, and the other hands the file path to that view model to open a new
 * drawing.
 */
using Autodesk.AutoCAD.EditorInput;
using SyroVel.Core.MVVM;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace SyroVel.PL.Models.Templates
{
    public class TemplateFileM : BaseM
    {
        /// <summary>
        /// Resolved from the app's service container each time an instance is created, including
        /// when JSON deserialization creates one.
        /// </summary>
        protected readonly IUpdateTemplatesWebService _webSrv = App.GetService<IUpdateTemplatesWebService>();
        protected readonly ILogService _logSrv = App.GetService<ILogService>();
        private bool _isSelected;
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); OnPropertyChanged(nameof(IsSelected)); }
        }

        private string _fileName;
        /// <summary>
        /// Newtonsoft serializes this under the property's own name, so renaming it changes the
        /// JSON key.
        /// </summary>
        public string name
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value); OnPropertyChanged(nameof(name)); }
        }

        private string _fileDir;
        [JsonIgnore]
        public string FileDir
        {
            get { return _fileDir; }
            set { SetProperty(ref _fileDir, value); OnPropertyChanged(nameof(FileDir)); }
        }

        private string _fileVersion;
        public string version
        {
            get { return _fileVersion; }
            set { SetProperty(ref _fileVersion, value); OnPropertyChanged(nameof(version)); }
        }

        /// <summary>
        /// Starts empty. An empty CloudVersion makes ParseExact throw, so IsNewestFile returns 1
        /// and IsNeedUpdate reports true until a cloud version is set.
        /// </summary>
        private string _cloudFileVersion = string.Empty;

        [JsonIgnore]
        public bool IsFileExists
        {
            get
            {
                return IsTemplateFileExists();
            }
        }
        [JsonIgnore]
        public bool IsNeedUpdate
        {
            get
            {
                return IsNeedUpdateFromCloud();
            }
        }

        /// <summary>
        /// False only when both versions parse and give the same date. It is true when the dates
        /// differ in either direction or when either version fails to parse.
        /// </summary>
        [JsonIgnore]
        public bool IsFileNewest
        {
            get
            {
                if (IsNewestFile() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public string CloudVersion
        {
            get { return _cloudFileVersion; }
            set { SetProperty(ref _cloudFileVersion, value); OnPropertyChanged(nameof(CloudVersion)); }
        }

        private string _fileDescription;
        public string description
        {
            get { return _fileDescription; }
            set 
            { 
                SetProperty(ref _fileDescription, value);
                // The direction flag is recomputed before description is announced, so a binding
                // that reads both sees the updated flag.
                ChangeDataGridDescriptionFlowDirection();
                OnPropertyChanged(nameof(description)); 
            }
        }

        /// <summary>
        /// Gives false when the description has any Hebrew character and true otherwise. What each
        /// value means on screen is decided by the view's binding.
        /// </summary>
        private void ChangeDataGridDescriptionFlowDirection()
        {
            if (ContainsHebrewCharacters(_fileDescription))
            {
                DataGridDescriptionFlowDirection = false;
            }
            else
            {
                DataGridDescriptionFlowDirection = true;
            }

        }

        /// <summary>
        /// Returns at the first character in U+0590–U+05FF. For example, in "Plan א" the check
        /// stops at 'א' (U+05D0) and returns true. Null or empty text gives false.
        /// </summary>
        private bool ContainsHebrewCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (char c in text)
            {
                // Hebrew Unicode range
                if (c >= 0x0590 && c <= 0x05FF)
                    return true;
            }

            return false;
        }

        private bool _flowDirection;
        [JsonIgnore]
        public bool DataGridDescriptionFlowDirection
        {
            get { return _flowDirection; }
            set { SetProperty(ref _flowDirection, value); OnPropertyChanged(nameof(DataGridDescriptionFlowDirection)); }
        }



        public TemplateFileM()
        {
            InitializeDataGridCommands();
        }

        /// <summary>
        /// Fields are set directly, so the description path skips
        /// ChangeDataGridDescriptionFlowDirection. DataGridDescriptionFlowDirection stays false
        /// until description is assigned through the property.
        /// </summary>
        public TemplateFileM(string _fileName, string _fileVersion, string _fileDescription)
        {
            InitializeDataGridCommands();
            this._fileName = _fileName;
            this._fileVersion = _fileVersion;
            this._fileDescription = _fileDescription;
        }

        /// <summary>
        /// The shown callers pass "yyyy.M.d", which reads year, month and day separated by dots. In
        /// that format, month and day may have one or two digits.
        /// </summary>
        private DateTime ConvertToDate(string dateString, string format = "yyyy.MM.d")
        {
            return DateTime.ParseExact(dateString, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the cloud date compared with the local date. Any parse failure, including a null
        /// or empty version, falls to the catch and returns 1, so a bad version counts as
        /// different.
        /// </summary>
        public int IsNewestFile()
        {
            try
            {
                DateTime d1 = ConvertToDate(this.version, "yyyy.M.d");
                DateTime d2 = ConvertToDate(this.CloudVersion, "yyyy.M.d");
                return d2.CompareTo(d1); // 1 = d2 is later, -1 = d2 is earlier, 0 = same
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Checks only by name inside the app-data templates folder. A null name makes Path.Combine
        /// throw ArgumentNullException.
        /// </summary>
        public bool IsTemplateFileExists()
        {
            if (File.Exists(Path.Combine(PathUtils.GetAppDataTemplatesFolder(), this.name)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// An update is needed when the local file is missing or the dates differ in either
        /// direction. A local version newer than the cloud one also asks for an update.
        /// </summary>
        private bool IsNeedUpdateFromCloud()
        {
            if (!IsTemplateFileExists() || IsNewestFile() != 0)
            {
                return true;
            }
            return false;
        }


        [JsonIgnore]
        public RelayCommand<object> UpdateFileFromCloudCmd { get; set; }
        [JsonIgnore]
        public RelayCommand<object> CreateNewDrawingCmd { get; set; }

        /// <summary>
        /// Called from both constructors, so instances built in code and by deserialization both
        /// get commands. Both canExecute callbacks return true.
        /// </summary>
        private void InitializeDataGridCommands()
        {
            UpdateFileFromCloudCmd = new RelayCommand<object>(execute: (object parameter) => UpdateFileFromCloudExecute(parameter), canExecute: (object parameter) => CanUpdateFileFromCloudExecute(parameter));
            CreateNewDrawingCmd = new RelayCommand<object>(execute: (object parameter) => OpenNewTemplateExecute(parameter), canExecute: (object parameter) => CanOpenNewTemplateExecute(parameter));
        }


        /// <summary>
        /// The parameter must be a DataGrid whose DataContext is a TemplatesVM; otherwise the
        /// method does nothing. IsDownloading is reset in finally even when SaveFile throws. That
        /// exception then reaches the outer catch and is logged, and the grid refresh is skipped.
        /// On success, version takes CloudVersion before UpdateAndSaveSettings runs, so the saved
        /// settings record the new version. If SaveFile returns false, version is unchanged but the
        /// grid is still refreshed.
        /// </summary>
        private async void UpdateFileFromCloudExecute(object parameter)
        {
            try
            {
                // Get the DataGrid from the parameter
                var datagrid = parameter as DataGrid;
                var ds = datagrid?.DataContext as TemplatesVM;

                if (ds != null && datagrid != null)
                {
                    // Trigger update
                    ds.IsDownloading = true;
                    try
                    {
                        if (await this._webSrv.SaveFile(PathUtils.GetAppDataTemplatesFolder(), this.name))
                        {
                            this.version = this.CloudVersion;

                            var settingCurrent = ds.SettingsM;
                            ds.UpdateAndSaveSettings();
                        }
                    }
                    finally
                    {
                        ds.IsDownloading = false;
                    }

                    // Force DataGrid to refresh its bindings
                    var itemsSource = datagrid.ItemsSource;
                    datagrid.ItemsSource = null;
                    datagrid.ItemsSource = itemsSource;
                }
            }
            catch (Exception ex)
            {
                this._logSrv.Err("Error Updating Template: " + ex.Message);
            }
        }

        private bool CanUpdateFileFromCloudExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// This method does not null-check the grid. A parameter that is not a DataGrid causes a
        /// NullReferenceException, which is logged and rethrown as a plain Exception that carries
        /// only the message.
        /// </summary>
        private void OpenNewTemplateExecute(object parameter)
        {
            try
            {
                // Get the DataGrid from the parameter
                var datagrid = parameter as DataGrid;
                var ds = datagrid.DataContext as TemplatesVM;

                if (ds != null)
                {
                    string filePath = Path.Combine(PathUtils.GetAppDataTemplatesFolder(), this.name);
                    // The path is stored on the view model before OnExecute, so the view model
                    // already holds it when that call runs.
                    ds.NewDrowingTemplatePath = filePath;
                    ds.OnExecute();
                }
            }
            catch (Exception ex)
            {
                this._logSrv.Err("Error Opening New Drawing: " + ex.Message);
                throw new Exception(ex.Message);
            }
        }

        private bool CanOpenNewTemplateExecute(object parameter)
        {
            return true;
        }


    }
}
