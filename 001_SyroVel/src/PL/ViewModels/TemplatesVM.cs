/*
 * Keeps a local list of template files in step with a cloud service's metadata and drives the
 * dialog that shows and refreshes them. UIInitBySettingsFile builds the list at startup: it reads
 * the settings file and merges cloud metadata when the settings report an update is due, or it
 * takes the cloud list as it stands when no settings file exists, and it saves the settings either
 * way. The refresh-all and update-selected commands download files into the application-data
 * templates folder, raise IsDownloading while they work and rebind the grid so its rows redraw.
 * SettingsM and FilesCollectionM are pointed at the same template list, and UpdateAndSaveSettings
 * copies the view's list back into the settings before writing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.ApNum;
using SyroVel.PL.Models.Templates;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using DataGrid = System.Windows.Controls.DataGrid;

namespace SyroVel.PL.ViewModels
{
    public class TemplatesVM : BaseDialogVM, ICommandInfo
    {
        /// <summary>
        /// Resolved from the application's service container while the instance is being
        /// constructed, so the service must be registered before any TemplatesVM is created.
        /// </summary>
        protected readonly IUpdateTemplatesWebService _webSrv = App.GetService<IUpdateTemplatesWebService>();
        public string NewDrowingTemplatePath { get; set; }
        string _title = null;
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Every path that changes the template list saves through here to CmdSettingFilePath, so
        /// the next startup reads the merged state.
        /// </summary>
        public void WriteSettings(TemplatesSettingsM templateSettingsM)
        {
            _ioSrv.Write(templateSettingsM, CmdSettingFilePath);
        }
        Version _version;
        public Version Version
        {
            get => _version;
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }
        /// <summary>
        /// The 600 by 700 defaults equal the minimum sizes below, so the window opens at its
        /// smallest allowed size.
        /// </summary>
        double _height = 600;
        public double Height
        {
            get => _height;
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }
        double _width = 700;
        public double Width
        {
            get => _width;
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }
        double _minHeight = 600;
        public double MinHeight
        {
            get => _minHeight;
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        double _minWidth = 700;
        public double MinWidth
        {
            get => _minWidth;
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        TemplateFilesCollectionM _filesCollectionM = new TemplateFilesCollectionM();
        public TemplateFilesCollectionM FilesCollectionM
        {
            get => _filesCollectionM;
            set
            {
                SetProperty(ref _filesCollectionM, value);
                OnPropertyChanged(nameof(FilesCollectionM));
            }
        }
        /// <summary>
        /// Set at the start of each download command and cleared in its finally block, so a failed
        /// download still clears the busy state.
        /// </summary>
        bool isDownloading = false;
        public bool IsDownloading
        {
            get => isDownloading;
            set
            {
                SetProperty(ref isDownloading, value);
                OnPropertyChanged(nameof(IsDownloading));
            }
        }

        TemplatesSettingsM _settingsM = new TemplatesSettingsM();
        public TemplatesSettingsM SettingsM
        {
            get => _settingsM;
            set
            {
                SetProperty(ref _settingsM, value);
                OnPropertyChanged(nameof(SettingsM));
            }
        }

        /// <summary>
        /// The commands are created here, before the view binds to them.
        /// </summary>
        public TemplatesVM() : base()
        {
            RelayCommandsCommandsInit();
        }

        /// <summary>
        /// Task.Run(...).GetAwaiter().GetResult() blocks the caller until the metadata arrives.
        /// Running the fetch on a pool thread keeps its continuations from waiting on the blocked
        /// UI thread.
        /// </summary>
        public void UIInitBySettingsFile()
        {
            if (File.Exists(CmdSettingFilePath))
            {
                SettingsM = _ioSrv.Read<TemplatesSettingsM>(CmdSettingFilePath);
                // A merge only happens when the cloud file_version differs from the stored one,
                // ignoring case. When an update is due but the versions match, the date and
                // version are still stamped and saved, so the next due check counts from now.
                if (SettingsM.IsNeedUpdate())
                {
                    TemplateFilesCollectionM templateFilesCollectionM = Task.Run(() => _webSrv.GetMetaData<TemplateFilesCollectionM>()).GetAwaiter().GetResult();
                    if (!templateFilesCollectionM.file_version.Equals(SettingsM.file_version, StringComparison.OrdinalIgnoreCase))
                    {
                        // Entries the cloud no longer lists are removed first. New names are then
                        // appended with CloudVersion equal to their version, while known names
                        // keep their local version and get only the cloud version and description,
                        // so local and cloud versions can be compared later.
                        SettingsM.RemoveNoNeedFiles(templateFilesCollectionM.templates.ToList());
                        foreach (var file in templateFilesCollectionM.templates)
                        {
                            var tf = SettingsM.GetTemplateFileByName(file.name);
                            if (tf == null)
                            {
                                SettingsM.TemplateFilesCollectionM.Add(file);
                                tf = file;
                                tf.CloudVersion = file.version;
                            }
                            else
                            {
                                tf.CloudVersion = file.version;
                                tf.description = file.description;
                            }

                        }

                    }
                    SettingsM.file_version = templateFilesCollectionM.file_version;
                    SettingsM.LastUpdateDate = DateTime.Now;

                    WriteSettings(SettingsM);
                }
                // Makes the view use the same list the settings hold.
                FilesCollectionM.templates = SettingsM.TemplateFilesCollectionM;
            }
            else
            {
                // With no settings file, every file's CloudVersion is set to its own version, so
                // nothing looks outdated on first run, and automatic updates start switched off.
                TemplateFilesCollectionM templateFilesCollectionM = Task.Run(() => _webSrv.GetMetaData<TemplateFilesCollectionM>()).GetAwaiter().GetResult();

                foreach (var file in templateFilesCollectionM.templates)
                {
                    file.CloudVersion = file.version;
                }
                TemplatesSettingsM settingsM = new TemplatesSettingsM();
                settingsM.LastUpdateDate = DateTime.Now;
                settingsM.file_version = templateFilesCollectionM.file_version;
                settingsM.TemplateFilesCollectionM = templateFilesCollectionM.templates;
                settingsM.IsUpdateAutomatically = false;
                SettingsM.TemplateFilesCollectionM = templateFilesCollectionM.templates;

                WriteSettings(settingsM);
                FilesCollectionM = templateFilesCollectionM;
            }

        }
        #region Commands implementation
        public RelayCommand<object> CancelCmd { get; set; }
        public RelayCommand<object> CloudRefreshAllCmd { get; set; }
        public RelayCommand<object> UpdateSelectedFilesCmd { get; set; }
        public RelayCommand<object> UpdateFileFromCloudCmd { get; set; }
        /// <summary>
        /// Each CanExecute returns true, so the commands themselves never disable their buttons.
        /// </summary>
        void RelayCommandsCommandsInit()
        {
            CancelCmd = new RelayCommand<object>(Cancel, CanCancel);
            CloudRefreshAllCmd = new RelayCommand<object>(Async_CloudRefreshAll, CanCloudRefreshAll);
            UpdateSelectedFilesCmd = new RelayCommand<object>(Async_UpdateSelectedFiles, CanUpdateSelectedFiles);
        }

        /// <summary>
        /// Closes the dialog with DialogResult.Cancel. OnExecute is the matching OK path.
        /// </summary>
        private void Cancel(object a)
        {
            DialogResult = DialogResult.Cancel;
            Window.Close();
        }
        private bool CanCancel(object obj)
        {
            return true;
        }

        /// <summary>
        /// Exceptions are caught and logged inside the method because an async void handler has no
        /// caller to receive them. A new name is added to the settings only after its download
        /// succeeds, so a failed one is tried again on the next refresh. An existing file is
        /// downloaded when IsNewestFile() is above zero or the file is missing on disk. If that
        /// download fails, version is not advanced and the file stays marked outdated.
        /// </summary>
        private async void Async_CloudRefreshAll(object a)
        {
            try
            {
                IsDownloading = true;
                // Looks up the view's grid by name before any network call.
                DataGrid _dataGrid = (DataGrid)Window.FindName("TemplateFilesDataGrid");

                TemplateFilesCollectionM templateFilesCollectionM = await _webSrv.GetMetaData<TemplateFilesCollectionM>();

                SettingsM.LastUpdateDate = DateTime.Now;
                SettingsM.RemoveNoNeedFiles(templateFilesCollectionM.templates.ToList());

                foreach (var file in templateFilesCollectionM.templates)
                {
                    // The lookup goes through FilesCollectionM, while additions go into the
                    // settings list. The view's list is pointed at the settings list once the loop
                    // ends.
                    var tf = FilesCollectionM.GetTemplateFileByName(file.name);
                    if (tf == null)
                    {
                        if (!await _webSrv.SaveFile(PathUtils.GetAppDataTemplatesFolder(), file.name)) continue;
                        SettingsM.TemplateFilesCollectionM.Add(file);
                        tf = file;
                        tf.CloudVersion = file.version;
                    }
                    else
                    {
                        tf.CloudVersion = file.version;
                    }

                    if (tf.IsNewestFile() > 0 || !tf.IsTemplateFileExists())
                    {
                        if (!await _webSrv.SaveFile(PathUtils.GetAppDataTemplatesFolder(), tf.name)) continue;
                        tf.version = tf.CloudVersion;
                        tf.description = tf.description;
                    }
                }

                FilesCollectionM.templates = SettingsM.TemplateFilesCollectionM;
                // file_version is stored only after all downloads have been attempted, and then
                // saved together with the merged list.
                SettingsM.file_version = templateFilesCollectionM.file_version;
                WriteSettings(SettingsM);

                // Clearing ItemsSource first makes the DataGrid rebuild its rows. Assigning the
                // same collection again on its own would not refresh them.
                _dataGrid.ItemsSource = null;
                _dataGrid.ItemsSource = FilesCollectionM.templates;

            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message);
            }
            finally { IsDownloading = false; }
        }
        private bool CanCloudRefreshAll(object obj)
        {
            return true;
        }

        /// <summary>
        /// The command parameter must be the DataGrid; any other argument ends the command before
        /// anything is downloaded. A selected file is unchecked only when its download succeeds, so
        /// failed files stay selected for a retry. Version numbers are not changed here.
        /// </summary>
        private async void Async_UpdateSelectedFiles(object arg)
        {
            var dataGrid = arg as DataGrid;
            if (dataGrid == null) return;
            try
            {
                IsDownloading = true;
                foreach (var file in FilesCollectionM.templates)
                {
                    if (!file.IsSelected) continue;
                    if (!await _webSrv.SaveFile(PathUtils.GetAppDataTemplatesFolder(), file.name)) continue;
                    file.IsSelected = false;
                }


                // Rebinding the grid to its own collection redraws the rows so the cleared
                // selections show.
                var existinItemsSourceCollection = dataGrid.ItemsSource;
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = existinItemsSourceCollection;
            }
            catch (Exception ex)
            {
                _logSrv.Err("UpdateSelectedFiles: " + ex.Message);
            }
            finally { IsDownloading = false; }
        }
        private bool CanUpdateSelectedFiles(object obj)
        {
            return true;
        }


        /// <summary>
        /// The list shown in the grid becomes the settings list before writing, so changes made
        /// through the rows are saved.
        /// </summary>
        public void UpdateAndSaveSettings()
        {
            SettingsM.TemplateFilesCollectionM = FilesCollectionM.templates;
            _ioSrv.Write(SettingsM, CmdSettingFilePath);
        }

        #endregion
        /// <summary>
        /// Closes the dialog with DialogResult.OK.
        /// </summary>
        public void OnExecute()
        {
            DialogResult = DialogResult.OK;
            Window.Close();
        }
    }
}
