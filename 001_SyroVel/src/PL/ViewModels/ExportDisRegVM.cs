/*
 * Backs a dialog that picks surfaces and the output paths of a distribution file and a register
 * file, and keeps those choices in a settings file. The constructor creates the commands, builds
 * the settings path, takes the current surface collections from the drawing service and then loads
 * or creates the settings, so the path must exist before LoadSettings runs. The surface commands
 * change selection flags on the shared surface list. The file commands fill Settings from a save
 * dialog and may pair the chosen file with a same-named companion. ExecuteMethod saves Settings
 * and closes the window.
 */
namespace SyroVel.PL.ViewModels
{
	using CommunityToolkit.Mvvm.Input;

	using System;
	using System.IO;
	using System.Windows;
	using SyroVel.PL.Models.ExportDisAndReg;
	using SyroVel.PL.Core.Interfaces;
	using Autodesk.Civil.DatabaseServices;
	using log4net;
	using System.Windows.Controls;
	using SyroVel.Utils;


	public class ExportDisRegVM : BaseDialogVM, ICommandInfo
	{
		private const string DialogTitle = " - Export Dis, Reg";
		private const string SettingsFileName = "ExportDisRegSettings.data";
		/// <summary>
		/// Set once in the constructor from the app-data folder and SettingsFileName; LoadSettings,
		/// ExecuteMethod and WriteSettings all read and write this one file.
		/// </summary>
		private readonly string SettingsFilePath;

        /// <summary>
        /// Every property below uses the same pattern: SetProperty stores the value and notifies,
        /// then OnPropertyChanged raises the notification a second time, even when the value did
        /// not change.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                SetProperty(ref title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        private string title = SD.APP_NAME + " Help";

        public Version Version
        {
            get => version;
            set
            {
                SetProperty(ref version, value);
                OnPropertyChanged(nameof(Version));
            }
        }
        /// <summary>
        /// The constructor writes the field directly, so this default is replaced without a change
        /// notification.
        /// </summary>
        private Version version = new Version(2024, 1, 1);

        public double Height
        {
            get => height;
            set
            {
                SetProperty(ref height, value);
                OnPropertyChanged(nameof(Height));
            }
        }
        /// <summary>
        /// Height and width start equal to their minimums, so the window opens at its smallest
        /// allowed size of 560 by 600.
        /// </summary>
        private double height = 560;

        public double Width
        {
            get => width;
            set
            {
                SetProperty(ref width, value);
                OnPropertyChanged(nameof(Width));
            }
        }
        private double width = 600;
        public double MinHeight
        {
            get => minHeight;
            set
            {
                SetProperty(ref minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        private double minHeight = 560;

        public double MinWidth
        {
            get => minWidth;
            set
            {
                SetProperty(ref minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }

        }
        private double minWidth = 600;
        /// <summary>
        /// Filled in the constructor; when settings are read from file, Settings.SurfaceColl is
        /// given this same list, so selection changes made here show up in Settings.
        /// </summary>
        private ExportDisAndRegCollectionsM collections;
		public ExportDisAndRegCollectionsM Collections
		{
			get => collections;
			set
			{
				SetProperty(ref collections, value);
				OnPropertyChanged(nameof(Collections));
			}
		}

		private ExportDisAndRegSettingsM settings;
		public ExportDisAndRegSettingsM Settings
		{ 
			get => settings;
			set
			{
				SetProperty(ref settings, value);
				OnPropertyChanged(nameof(Settings));
			}

		}

		public string IgnoreZSmallOrEqualTo0Name
		{
			get => ignoreZSmallOrEqualTo0Name;
			set
			{
				SetProperty(ref ignoreZSmallOrEqualTo0Name, value);
				OnPropertyChanged(nameof(IgnoreZSmallOrEqualTo0Name));
			}
		}

		private string ignoreZSmallOrEqualTo0Name = "ignoreZsmallorequalto0";

		public bool IsHelpEnabled
		{
			get => isHelpEnabled;
			set
			{
				SetProperty(ref isHelpEnabled, value);
				OnPropertyChanged(nameof(IsHelpEnabled));
			}
		}

		private bool isHelpEnabled = false;

		/// <summary>
		/// Steps run in a fixed order: version before the title, the settings path before
		/// LoadSettings. LoadSettings assigns the settings field directly, so no change
		/// notification is raised.
		/// </summary>
		public ExportDisRegVM(Version version)
		{

			this.version = version;

			InitializeCommands();

			this.SettingsFilePath = Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName) ?? "";

			this.WindowTitle = GetDialogTitle();
			collections = _c3dSrv.GetExportDisRegData();
			LoadSettings(collections);
			this.IsHelpEnabled = false;

		}
		public RelayCommand SelectAllSurfacesCmd
		{
			get;
			private set;
		}


		public RelayCommand UnSelectAllSurfaceCmd
		{
			get;
			private set;
		}

		public RelayCommand OpenRegFileCmd
		{
			get;
			private set;
		}

		public RelayCommand OpenDisFileCmd
		{
			get;
			private set;
		}

		public RelayCommand<object> ExecuteCmd
		{
			get;
			set;
		}

		public RelayCommand<object> CancelCmd
		{
			get;
			set;
		}

		public override RelayCommand<object> HelpCmd { get; set; }

		public override RelayCommand<object> UrlOpenCmd { get; set; }

		/// <summary>
		/// Every CanExecute callback here returns true, so these commands are always enabled.
		/// </summary>
		private void InitializeCommands()
		{

			this.SelectAllSurfacesCmd = new RelayCommand(this.SelectAllSurfacesMethod, this.SelectAllSurfacesCanExecute);
			this.UnSelectAllSurfaceCmd = new RelayCommand(this.UnSelectAllSurfacesMethod, this.UnSelectAllSurfacesCanExecute);
			this.OpenRegFileCmd = new RelayCommand(this.OpenRegFileMethod, this.OpenRegFileCanExec);
			this.OpenDisFileCmd = new RelayCommand(this.OpenDisFileMethod, this.OpenDisFileCanExec);

			this.HelpCmd = new RelayCommand<object>(this.HelpMethod, this.HelpCanExecute);

			this.UrlOpenCmd = new RelayCommand<object>(this.OnUrlOpen, this.CanUrlOpen);
		}

		private void SelectAllSurfacesMethod()
		{
			// Sets IsSelected on every surface; an empty collection leaves nothing to change.
			foreach (SurfaceM surface in this.Collections.SurfaceColl)
			{
				surface.IsSelected = true;
			}
		}

		private bool SelectAllSurfacesCanExecute()
		{
			return true;
		}

		private void UnSelectAllSurfacesMethod()
		{
			foreach (SurfaceM surface in this.Collections.SurfaceColl)
			{
				surface.IsSelected = false;
			}
		}

		private bool UnSelectAllSurfacesCanExecute()
		{
			return true;
		}

		/// <summary>
		/// The save dialog opens in the folder of the current register path and proposes its file
		/// name. If the chosen file exists, its folder is searched for the same path with a .dis
		/// extension, compared without case. For example, C:\out\a.txt looks for C:\out\a.dis, and
		/// if that file is found it becomes DisFilePath.
		/// </summary>
		private void OpenRegFileMethod()
		{
			var file = _dlgSrv.SaveFileDialog_1(
				new System.Collections.Generic.List<string> { "Register file (*.txt)|*.txt" },
				System.IO.Path.GetDirectoryName(this.Settings.RegFilePath),
				System.IO.Path.GetFileName(this.Settings.RegFilePath),
				this.Window);

			if (!String.IsNullOrEmpty(file))
			{
				this.Settings.RegFilePath = file;
				if (!this.Settings.IsRegFile)
				{
					this.Settings.IsRegFile = true;
				}

				if (File.Exists(file))
				{
					int filesCount = (new FileInfo(file)).Directory.GetFiles().Length;
					FileInfo[] files = (new FileInfo(file)).Directory.GetFiles();
					foreach (FileInfo fileInfo in files)
					{
						string tmpFileName = System.IO.Path.ChangeExtension(file, ".dis");
						if (string.Equals(fileInfo.FullName, tmpFileName, StringComparison.OrdinalIgnoreCase))
						{
							this.Settings.DisFilePath = tmpFileName;
							return;
						}

					}
				}
			}
			else
			{
				// An empty result means the dialog was dismissed; the register output is turned
				// off only when no path had been stored before.
				if (string.IsNullOrEmpty(this.Settings.RegFilePath))
				{
					this.Settings.IsRegFile = false;
				}
			}

			return;
		}

		private bool OpenRegFileCanExec()
		{
			return true;
		}

		/// <summary>
		/// Works like the register picker, but a name without an extension gets ".dis" added, so
		/// C:\out\b becomes C:\out\b.dis. The companion it looks for has the same path with a .reg
		/// extension.
		/// </summary>
		private void OpenDisFileMethod()
		{
			var file = _dlgSrv.SaveFileDialog_1(
				new System.Collections.Generic.List<string> { "Distirbution file (*.txt)|*.txt" },
				Path.GetDirectoryName(this.Settings.DisFilePath),
				Path.GetFileName(this.Settings.DisFilePath),
				this.Window);

			if (!String.IsNullOrEmpty(file))
			{
				if (!Path.HasExtension(file))
				{
					file = file + ".dis";
				}
				
				this.Settings.DisFilePath = file;
				if (!this.Settings.IsDisFile)
				{
					this.Settings.IsDisFile = true;
				}

				if (File.Exists(file))
				{
					int filesCount = (new FileInfo(file)).Directory.GetFiles().Length;
					FileInfo[] files = (new FileInfo(file)).Directory.GetFiles();
					foreach (FileInfo fileInfo in files)
					{
						string tmpFileName = System.IO.Path.ChangeExtension(file, ".reg");
						if (string.Equals(fileInfo.FullName, tmpFileName, StringComparison.OrdinalIgnoreCase))
						{
							this.Settings.RegFilePath = tmpFileName;
							return;
						}

					}
				}
			}
			else
			{
				// Uses IsNullOrWhiteSpace, so a stored path that is only spaces also turns the
				// distribution output off.
				if (string.IsNullOrWhiteSpace(this.Settings.DisFilePath))
				{
					this.Settings.IsDisFile = false;
				}
			}

			return;

		}

		private bool OpenDisFileCanExec()
		{
			return true;
		}

		/// <summary>
		/// Settings are written before the window closes, so the next dialog's LoadSettings reads
		/// these choices. DialogResult is left as it was.
		/// </summary>
		private void ExecuteMethod(object p)
		{

			this._ioSrv.Write<ExportDisAndRegSettingsM>(this.Settings, this.SettingsFilePath);
			((System.Windows.Window)this.Window).Close();
		}

		private bool ExecuteCanExecute(object p)
		{
			return true;
		}

		/// <summary>
		/// Sets DialogResult to Cancel and closes without writing, so changes made in this dialog
		/// are not saved by this path.
		/// </summary>
		private void CancelMethod(object p)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			((System.Windows.Window)this.Window).Close();
		}

		private bool CancelCanExecute(object p)
		{
			return true;
		}

		/// <summary>
		/// Loads the RTF help text through the IO service and shows it under the title "Help to "
		/// plus the dialog title. Any exception is logged and shown as a warning instead of being
		/// passed on.
		/// </summary>
		private void HelpMethod(object obj)
		{
			try
			{
				var vm = new HelpCmdVM(this._ioSrv.GetHelpCmdRtfFile("ExportDisRegHelpCmd.rtf")) { Title = "Help to " + this.GetDialogTitle() };
				this._plSrv.ShowHelpCmd(vm);
			}
			catch (Exception ex)
			{
				this._logSrv.Err(ex.Message + " HelpMethod - metoda wykonaja część głowną poleceniaY");
				this._dlgSrv.ShowWrn(GetDialogTitle() + ". Błąd!", ex.Message);
			}
		}

		private bool HelpCanExecute(object obj)
		{
			return true;
		}
		/// <summary>
		/// With the version 2024.1.1, the result ends in ", ver. 2024.1.1".
		/// </summary>
		public override string GetDialogTitle()
		{
			return $"{this.Title}, ver. {this.Version}";
		}

		private void LoadSettings(ExportDisAndRegCollectionsM collectionsM)
		{
			var file = this.SettingsFilePath;
			FileInfo fi = new FileInfo(file);

			if (fi.Exists)
			{
				// The saved choices are read back; the element list is always the current
				// drawing's.
				this.settings = this._ioSrv.Read<ExportDisAndRegSettingsM>(file);
				this.settings.SurfaceColl = collectionsM.SurfaceColl;
			}
			else
			{
				// With no file yet, defaults are built from the current collections and written at
				// once, so the next dialog takes the read branch.
				this.settings = ExportDisAndRegSettingsM.GetDefaults(collectionsM);
				this._ioSrv.Write<ExportDisAndRegSettingsM>(this.settings, file);
			}

			// Runs after either branch, on whichever settings object was loaded or created.
			this.settings.SetAutomaticOpen();
		}

		/// <summary>
		/// Writes the same file as ExecuteMethod but leaves the window open.
		/// </summary>
		public void WriteSettings()
		{
			this._ioSrv.Write<ExportDisAndRegSettingsM>(this.Settings, this.SettingsFilePath);
		}

	}
}
