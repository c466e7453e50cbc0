/*
 * Backs a WPF dialog where the user picks which subassembly points to include and adjusts their
 * colors and text offsets. The constructor sets the titles, copies the given points into
 * PointsColl and calls Init, which creates every command the view binds to. Most commands change
 * the point objects in place: select, unselect, reset and color. Save and open move the whole
 * collection to and from a .points file through _ioSrv, and save also records the path and its
 * folder in the shared settings object. Execute and Cancel put the outcome in DialogResult and
 * close Window, leaving the edited PointsColl on this object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using Autodesk.AutoCAD.Colors;
using SyroVel.PL.Models;
using SyroVel.PL.Models.RoadElevation;
using CommunityToolkit.Mvvm.Input;

namespace SyroVel.PL.ViewModels  
{
	/// <summary>
	/// ViewModel for the Road Elevation Points dialog.
	/// 
	/// Users can:
	/// - Select which points to include
	/// - Assign custom colors to points
	/// - Save/load point configurations to/from a file
	/// - Reset points to their default settings
	/// </summary>
	public class RoadElevationPointsVM : BaseDialogVM
	{
		#region Constants

		/// <summary>
		/// Title suffix for the dialog
		/// </summary>
		private const string _titlePostfix = " - Road Elevation Points";

		/// <summary>
		/// Filename for storing the latest points configuration
		/// </summary>
		private const string _cmdSettingPointsLatestFileName = "RoadElevationPointsData.points";
		/// <summary>
		/// The filter uses the "description|pattern" form, and both the save and open dialogs
		/// receive it, so only .points files are offered.
		/// </summary>
		private const string _fileFilterPoints = "Points (*.points)|*.points";

		#endregion

		#region Private Fields

		/// <summary>
		/// Full path to the latest points configuration file
		/// </summary>
		private readonly string cmdSettingPointsLatestPath;

		/// <summary>
		/// Application settings for road elevation functionality
		/// </summary>
		private RoadElevationSettingsM _appSettingsRoadElevation;

		/// <summary>
		/// Flag indicating whether help button is enabled
		/// </summary>
		private bool isHelpEnabled;

		#endregion

		#region Commands

		/// <summary>
		/// These are the backing fields for the public command properties below; Init fills them
		/// while the constructor runs.
		/// </summary>
		private RelayCommand<object> selectAllPointsCmd;
		private RelayCommand<object> unSelectAllPointsCmd;
		private RelayCommand<object> savePointsEditCmd;
		private RelayCommand<object> openFilePointsEditCmd;
		private RelayCommand executeCmd;
		private RelayCommand<object> cancelCmd;
		private RelayCommand<object> setDefaultPointsCmd;
		private RelayCommand<object> setDefaultPointCmd;
		private RelayCommand<object> helpCmd;
		private RelayCommand<object> urlOpenCmd;
		private RelayCommand<object> selectColorCmd;

		#endregion

		#region Public Properties

		/// <summary>
		/// Current road elevation settings containing paths and configuration data
		/// </summary>
		public RoadElevationSettingsM AppSettingsRoadElevation
		{
			get => _appSettingsRoadElevation;
			// SetProperty already raises PropertyChanged when the value differs, and the extra
			// OnPropertyChanged raises it again, so bindings get a notification on every
			// assignment, even an unchanged one.
			set { SetProperty(ref _appSettingsRoadElevation, value); OnPropertyChanged(nameof(AppSettingsRoadElevation)); }
		}

		/// <summary>
		/// Collection of road subassembly points that can be configured for elevation calculations
		/// </summary>
		public ObservableCollection<SubAssemblyPointM> PointsColl
		{
			get => _pointsColl;
			set { SetProperty(ref _pointsColl, value); OnPropertyChanged(nameof(PointsColl)); }
		}
		/// <summary>
		/// It starts as an empty collection so that bindings see a non-null value before the
		/// constructor assigns the real points.
		/// </summary>
		private ObservableCollection<SubAssemblyPointM> _pointsColl = new ObservableCollection<SubAssemblyPointM>();

		/// <summary>
		/// Name of the active corridor being processed
		/// </summary>
		public string CorridorName
		{
			get => _corridorName;
			set { SetProperty(ref _corridorName, value); OnPropertyChanged(nameof(CorridorName)); }
		}
		private string _corridorName = "";

		/// <summary>
		/// Dialog window title
		/// </summary>
		public string Title
		{
			get => _title;
			set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); }
		}
		private string _title = "";

		/// <summary>
		/// Application version string displayed in UI
		/// </summary>
		public string Version
		{
			get => _version;
			set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); }
		}
		private string _version = "";

		/// <summary>
		/// Gets the directory containing the assembly
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				// Location is a plain file path, and UriBuilder turns it into a URI whose Path is
				// percent-escaped. For example, "C:\Tools\My Plugin\a.dll" gives
				// "C:/Tools/My%20Plugin/a.dll", and unescaping it before GetDirectoryName yields
				// "C:\Tools\My Plugin".
				UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
				return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
			}
		}

		/// <summary>
		/// Gets or sets whether the help button is enabled
		/// </summary>
		public bool IsHelpEnabled
		{
			get => isHelpEnabled;
			set
			{
				SetProperty(ref isHelpEnabled, value);
				OnPropertyChanged(nameof(IsHelpEnabled));
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the RoadElevationPointsVM class
		/// </summary>
		/// <param name="version">Application version string</param>
		/// <param name="corridorName">Name of the active corridor</param>
		/// <param name="points">Collection of points from the corridor template</param>
		/// <param name="settings">Road elevation settings including file paths</param>
		/// <param name="cmdSettingPointsFilePath">Path to saved points configuration file</param>
		public RoadElevationPointsVM(
			string version,
			string corridorName,
			List<SubAssemblyPointM> points,
			RoadElevationSettingsM settings,
			string cmdSettingPointsFilePath)
		{
			// The title joins a resource label with the corridor name, for example "<label>: Main"
			// for the corridor "Main".
			Title = string.Format(
			  Resources.RoadElevationPointsVM + ": {0}",
			  corridorName);
			Version = version;
			// GetDialogTitle reads Title and Version, so both must be set before this line or the
			// window title would be incomplete.
			WindowTitle = GetDialogTitle();
			AppSettingsRoadElevation = settings;
			// The new collection holds the same elements as the list, but later adds or removes on
			// the list do not reach PointsColl.
			PointsColl = new ObservableCollection<SubAssemblyPointM>(points);
			cmdSettingPointsLatestPath = cmdSettingPointsFilePath;
			// Until Init runs, every command property is null, so it must finish before the view
			// binds.
			Init();
			IsHelpEnabled = false;
		}
		#endregion

		#region Commands

		// Implementation of various command properties
		public RelayCommand<object> SelectAllPointsCmd { get => selectAllPointsCmd; private set => selectAllPointsCmd = value; }

		public RelayCommand<object> UnSelectAllPointsCmd { get => unSelectAllPointsCmd; private set => unSelectAllPointsCmd = value; }

		public RelayCommand<object> SavePointsEditCmd { get => savePointsEditCmd; private set => savePointsEditCmd = value; }

		public RelayCommand<object> OpenFilePointsEditCmd { get => openFilePointsEditCmd; private set => openFilePointsEditCmd = value; }

		public RelayCommand ExecuteCmd { get => executeCmd; private set => executeCmd = value; }

		public RelayCommand<object> CancelCmd { get => cancelCmd; private set => cancelCmd = value; }

		public RelayCommand<object> SetDefaultPointsCmd { get => setDefaultPointsCmd; private set => setDefaultPointsCmd = value; }

		public RelayCommand<object> SetDefaultPointCmd { get => setDefaultPointCmd; private set => setDefaultPointCmd = value; }

		/// <summary>
		/// These override properties declared in the base dialog ViewModel; Init assigns HelpCmd.
		/// </summary>
		public override RelayCommand<object> HelpCmd { get => helpCmd; set => helpCmd = value; }

		public override RelayCommand<object> UrlOpenCmd { get => urlOpenCmd; set => urlOpenCmd = value; }

		public RelayCommand<object> SelectColorCmd
		{
			get => selectColorCmd;
			set => selectColorCmd = value;
		}

		/// <summary>
		/// Each command pairs an execute handler with a can-execute handler, and every can-execute
		/// here returns true, so the buttons are never disabled by this class.
		/// </summary>
		private void Init()
		{
			SelectAllPointsCmd = new RelayCommand<object>(OnExecuteSelectAllPoints, OnCanExecuteSelectAllPoints);
			UnSelectAllPointsCmd = new RelayCommand<object>(OnExecuteUnSelectAllPoints, OnCanExecuteUnSelectAllPoints);
			SavePointsEditCmd = new RelayCommand<object>(OnExecuteSavePointsEdit, OnCanExecuteSavePointsEdit);
			OpenFilePointsEditCmd = new RelayCommand<object>(OnExecuteOpenFilePointsEdit, OnCanExecuteOpenFilePointsEdit);
			ExecuteCmd = new RelayCommand(OnExecuteExecute, OnCanExecuteExecute);
			CancelCmd = new RelayCommand<object>(OnExecuteCancel, OnCanExecuteCancel);
			SetDefaultPointsCmd = new RelayCommand<object>(OnExecuteSetDefaultPoints, OnCanExecuteSetDefaultPoints);
			SetDefaultPointCmd = new RelayCommand<object>(OnExecuteSetDefaultPoint, OnCanExecuteSetDefaultPoint);
			HelpCmd = new RelayCommand<object>(OnExecuteHelp, OnCanExecuteHelp);
			SelectColorCmd = new RelayCommand<object>(OnExecuteSelectColor, OnCanExecuteSelectColor);
		}

		/// <summary>
		/// Each point's flag changes while the collection stays the same; an empty collection does
		/// nothing.
		/// </summary>
		private void OnExecuteSelectAllPoints(object a)
		{
			foreach (var point in PointsColl)
			{
				point.IsSelected = true;
			}
		}

		private bool OnCanExecuteSelectAllPoints(object a)
		{
			return true;
		}

		private void OnExecuteUnSelectAllPoints(object a)
		{
			foreach (var point in PointsColl)
			{
				point.IsSelected = false;
			}
		}

		private bool OnCanExecuteUnSelectAllPoints(object a)
		{
			return true;
		}

		/// <summary>
		/// The save dialog opens in LastPointsFolder. A null or empty result means the dialog was
		/// dismissed, so nothing is written and the settings stay as they were.
		/// </summary>
		private void OnExecuteSavePointsEdit(object a)
		{
			try
			{
				var filePath = _dlgSrv.SaveFileDialog_1(
					new() { _fileFilterPoints },
					AppSettingsRoadElevation.LastPointsFolder,
					Resources.msgSavePointsEdit,
					Window);

				if (!string.IsNullOrEmpty(filePath))
				{
					// The write comes before the settings update, so if Write throws, the catch
					// runs and LastPointsFilePath and LastPointsFolder keep their old values.
					_ioSrv.Write(PointsColl, filePath);
					AppSettingsRoadElevation.LastPointsFilePath = filePath;
					AppSettingsRoadElevation.LastPointsFolder = GetPointsFileFolder(filePath);
				}
			}
			catch (Exception ex)
			{
				// Any exception from the dialog or the write is reported to the user here, and the
				// method returns normally.
				_dlgSrv.ShowMsg(Title, ex.Message);
				_dlgSrv.ShowErr(Title, string.Format(Title, Resources.itemCouldNotCompleted, Resources.txtPath, ex.Message));
			}
		}

		private bool OnCanExecuteSavePointsEdit(object a)
		{
			return true;
		}

		/// <summary>
		/// Loading replaces the whole collection rather than editing the existing points, so the
		/// PointsColl setter notifies the grid of the new list. Unlike saving, it does not update
		/// LastPointsFolder or LastPointsFilePath.
		/// </summary>
		private void OnExecuteOpenFilePointsEdit(object a)
		{
			try
			{
				var filePath = _dlgSrv.OpenFileDialog_1(
				  new() { _fileFilterPoints },
				  _appSettingsRoadElevation.LastPointsFolder,
				  Window
				);

				if (!string.IsNullOrEmpty(filePath))
				{
					PointsColl = _ioSrv.Read<ObservableCollection<SubAssemblyPointM>>(filePath);
					// SetColor runs on each point's TextColor after deserialization, before the
					// grid shows the loaded points.
					foreach (var p in PointsColl) p.TextColor.SetColor();
				}
			}
			catch (Exception ex)
			{
				_dlgSrv.ShowMsg(Title, ex.Message);
				_dlgSrv.ShowErr(Title, string.Format(Title, Resources.itemCouldNotCompleted, Resources.txtPath, ex.Message));
			}
		}

		private bool OnCanExecuteOpenFilePointsEdit(object a)
		{
			return true;
		}

		/// <summary>
		/// DialogResult is set before Close so that code reading it after the window closes sees
		/// OK; Window must be a WPF Window or the cast throws.
		/// </summary>
		private void OnExecuteExecute()
		{
			DialogResult = System.Windows.Forms.DialogResult.OK;
			((System.Windows.Window)Window).Close();
		}
		private bool OnCanExecuteExecute()
		{
			return true;
		}

		/// <summary>
		/// Cancel only records the result and closes the window; point edits already made in place
		/// are not undone.
		/// </summary>
		private void OnExecuteCancel(object a)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			((System.Windows.Window)Window).Close();
		}

		private bool OnCanExecuteCancel(object a)
		{
			return true;
		}

		private void OnExecuteSetDefaultPoints(object a)
		{
			SetDefaultPoints();
		}

		private bool OnCanExecuteSetDefaultPoints(object a)
		{
			return true;
		}

		private void OnExecuteSetDefaultPoint(object a)
		{
			// The command parameter must be the points DataGrid. Any other parameter throws on the
			// next lines; with no selected row nothing is reset.
			var dataGrid = a as DataGrid;
			var item = dataGrid.SelectedItem as SubAssemblyPointM;
			if (item == null)
				return;

			// These are the same default values that SetDefaultPoints applies to every point, here
			// applied to the selected row only.
			item.IsSelected = false;
			item.TextOffset = 0;
			item.IsOverrideColor = false;
			// With A = 0 the color is fully transparent black.
			item.Color = new System.Windows.Media.Color() { A = 0, R = 0, G = 0, B = 0 };
		}

		private bool OnCanExecuteSetDefaultPoint(object a)
		{
			return true;
		}

		private void OnExecuteHelp(object a)
		{
			try
			{
				// Help text is loaded from an RTF file by name. If loading or showing it fails,
				// the error is logged and shown as a warning, and the dialog stays open.
				var vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("RoadElevationPointsVM.rtf"));
				vm.Title = $"{DrawWindowService._helpCaption} - {GetDialogTitle()}";
				_plSrv.ShowHelpCmd(vm);
			}
			catch (Exception ex)
			{
				_logSrv.Err($"{ex.Message}\n");
				_dlgSrv.ShowWrn($"{GetDialogTitle()} - {Resources.mbHelp}", ex.Message ?? "");
			}
		}

		private bool OnCanExecuteHelp(object a)
		{
			return true;
		}

		private void OnExecuteSelectColor(object a)
		{
			var point = a as SubAssemblyPointM;
			// A null result leaves the point unchanged. A chosen color also turns on the override
			// and selects the point, so a point colored here is included.
			var color = _c3dSrv.SelectAutoCADColor();
			if (color != null)
			{
				point.TextColor = color;
				point.IsOverrideColor = true;
				point.IsSelected = true;
			}
		}

		private bool OnCanExecuteSelectColor(object a)
		{
			return true;
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// This produces the Title, then " | ", then Version; the window title and the help caption
		/// are both built from it.
		/// </summary>
		public override string GetDialogTitle()
		{
			return $"{Title} | {Version}";
		}

		/// <summary>
		/// DirectoryName gives the folder that holds the file, and FullName makes it absolute. For
		/// example, "D:\Data\roads.points" gives "D:\Data", and a relative path is resolved against
		/// the current directory.
		/// </summary>
		private string GetPointsFileFolder(string filePath)
		{
			var fileInfo = new FileInfo(filePath);
			var info = new DirectoryInfo(fileInfo.DirectoryName);
			return info.FullName;
		}

		/// <summary>
		/// This is public, so the reset can also be triggered from outside the dialog. Each point
		/// loses its selection, offset, color override and color, while the collection itself stays
		/// the same.
		/// </summary>
		public void SetDefaultPoints()
		{
			foreach (var point in PointsColl)
			{
				point.IsSelected = false;
				point.TextOffset = 0;
				point.IsOverrideColor = false;
				point.Color = new System.Windows.Media.Color() { A = 0, R = 0, G = 0, B = 0 };
			}
		}
		#endregion
	}
}
