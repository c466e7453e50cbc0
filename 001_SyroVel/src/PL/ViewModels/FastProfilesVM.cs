/*
 * View model for a dialog that creates Civil 3D surface profiles and profile views for the
 * alignments the user ticks. The constructor wires the commands, builds the settings file path and
 * the window title, loads the alignment and surface collections from the Civil 3D service, and
 * then derives default settings from those collections. Execute checks the choices, closes the
 * window and asks for a point in the drawing. It then creates a profile and a profile view for
 * each checked alignment inside one transaction, stacking the views upward. WriteSettings saves
 * the current Settings to the user data file.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models;
using SyroVel.PL.Models.FastProfiles;
using SyroVel.ServProvider.Interfaces;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CivilApp = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace SyroVel.PL.ViewModels;

public class FastProfilesVM : BaseDialogVM, ICommandInfo
{
  const string DIALOGTITLE = " - Fast Profiles";
  const string DIALOGFILE = "FastProfilesSettings.data";
  readonly string _dialogFile;

  string _title = SD.APP_NAME + DIALOGTITLE;
  public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(); } }

  Version _version = new Version(2, 0, 0, 0);
  public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(); } }

  double _height = 300;
  public double Height { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(); } }

  double _width = 400;
  public double Width { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(); } }

  double _minHeight = 300;
  public double MinHeight { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(); } }

  double _minWidth = 400;
  public double MinWidth { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(); } }

  FastProfilesCollectionsM _collections;
  public FastProfilesCollectionsM Collections { get => _collections; set { SetProperty(ref _collections, value); OnPropertyChanged(); } }

  FastProfilesSettingsM _settings;
  public FastProfilesSettingsM Settings { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(); } }

  bool _isHelpEnabled;
  public bool IsHelpEnabled { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(); } }


  public FastProfilesVM() : base()
  {
    //Create Commands
    CreateCommands();

    //get dialog file from user directory
    _dialogFile = Path.Combine(AppPath.AppDataC3DILDir, DIALOGFILE) ?? "";

    //get WindowTitle with version info
    WindowTitle = GetDialogTitle();

    //get alignments and surfaces for profiles
    _collections = _c3dSrv.GetFastProfilesData();

    SetDefaults();

    //serving help
    IsHelpEnabled = false;
  }

  void SetDefaults()
  {
    // Assigns the field rather than the property, so no change notification is raised here.
    _settings = FastProfilesSettingsM.GetDefaults(_collections);
  }


  #region Commands

  RelayCommand<object>? _helpCmd;
  RelayCommand<object>? _urlOpenCmd;

  public RelayCommand? SelectAllCmd { get; private set; }
  public RelayCommand? UnSelectAllCmd { get; private set; }
  public RelayCommand<object>? ExecuteCmd { get; private set; }
  public RelayCommand<object>? CancelCmd { get; private set; }


  /// <summary>
  /// These base-class commands are backed by the private fields above; CreateCommands assigns them
  /// through these setters.
  /// </summary>
  public override RelayCommand<object>? HelpCmd { get => _helpCmd; set => _helpCmd = value; }
  public override RelayCommand<object>? UrlOpenCmd { get => _urlOpenCmd; set => _urlOpenCmd = value; }

  // Initialize Commands
  void CreateCommands()
  {
    SelectAllCmd = new RelayCommand(SelectAll_Execute, SelectAll_CanExecute);
    UnSelectAllCmd = new RelayCommand(UnSelectAll_Execute, UnSelectAll_CanExecute);
    ExecuteCmd = new RelayCommand<object>(Execute_ExecuteAsync, Execute_CanExecute);
    CancelCmd = new RelayCommand<object>(Cancel_Execute, Cancel_CanExecute);
    HelpCmd = new RelayCommand<object>(Help_Execute, Help_CanExecute);
    UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
  }

  // Implement Members
  void SelectAll_Execute()
  {
    // Sets IsChecked on every item in ProfilesColl; UnSelectAll below clears the same flag.
    foreach (var item in Collections.ProfilesColl)
        item.IsChecked = true;
  }

  bool SelectAll_CanExecute() => true;

  void UnSelectAll_Execute()
  {
    foreach (var item in Collections.ProfilesColl)
        item.IsChecked = false;
  }

  bool UnSelectAll_CanExecute() => true;

  void Execute_ExecuteAsync(object? a)
  {
    // Stops at the first checked item. If none is checked, a message is shown and the dialog stays
    // open.
    bool profile = false;
    foreach (var item in Collections.ProfilesColl)
    {
      if (item.IsChecked)
      {
        profile = true;
        break;
      }
    }
    if (!profile)
    {
      _dlgSrv.ShowMsg(Title, "Zvolte alepoň jeden profil");
      return;
    }

    // The surface is checked before the window closes, so the user can still pick one.
    if (Settings.SelectedSurface == null)
    {
      _dlgSrv.ShowMsg(Title, "Zvolte povrh pro profil");
      return;
    }

    //Close dialog
    ((System.Windows.Window)Window).Close();

    // Promt for insertion point
    var ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
    PromptPointOptions ppo = new("Vyberte místo vložení pole profilů: ");
    PromptPointResult ppr = ed.GetPoint(ppo);
    // Any status other than OK, such as Escape, passes this same view model to ShowFastProfiles,
    // so the earlier choices are kept.
    if (ppr.Status != PromptStatus.OK)
    {
      _plSrv.ShowFastProfiles(this);
      return;
    }
    var insertPoint = ppr.Value;

    //get surface for profile
    Autodesk.Civil.DatabaseServices.Surface surfProfile = _c3dSrv.OpenSurface(Settings.SelectedSurface.Name, OpenMode.ForRead);
    // By this point the window is already closed, so a failed surface load ends the command after
    // the message.
    if (surfProfile == null)
    {
      _dlgSrv.ShowMsg(Title, "Povrch " + Settings.SelectedSurface.Name + " se nepodařilo načist.");
      return;
    }

    var civilDoc = CivilApp.ActiveDocument;
    var profileSettings = civilDoc.Settings.GetSettings<Autodesk.Civil.Settings.SettingsProfile>();
    var profileViewSettings = civilDoc.Settings.GetSettings<Autodesk.Civil.Settings.SettingsProfileView>();
    // The profile style and label set come from the drawing's default profile settings, not from
    // the dialog.
    ObjectId profileStyleId = profileSettings.StyleSettings.ProfileStyleId.Value;
    ObjectId profileLabelSeId = profileSettings.StyleSettings.ProfileLabelSetId.Value;

    // createdTr tells whether GetTransaction started a new transaction. Only then does this method
    // commit and dispose it; otherwise the transaction is left to its owner.
    Transaction tr = _c3dSrv.GetTransaction(out bool createdTr);
    try
    {
      foreach (FastProfilesProfileM prof in Collections.ProfilesColl)
      {
        if (!prof.IsChecked)
          continue;

        // Alignments that cannot be read are skipped without a message.
        var align = _c3dSrv.ReadAlignment(prof.AlignmentName, OpenMode.ForRead);
        if (align == null)
          continue;

        Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
        try
        {
          // Adding a new GUID to the surface name gives each profile a distinct name, even on
          // repeated runs against the same surface.
          Autodesk.AutoCAD.DatabaseServices.ObjectId profileId = Autodesk.Civil.DatabaseServices.Profile.CreateFromSurface(
            surfProfile.Name + Guid.NewGuid().ToString(),
            align.ObjectId,
            surfProfile.ObjectId,
            db.Clayer,
            profileStyleId,
            profileLabelSeId
            );

          var profObj = tr.GetObject(profileId, OpenMode.ForWrite);

          Autodesk.AutoCAD.DatabaseServices.ObjectId profileViewId = Autodesk.Civil.DatabaseServices.ProfileView.Create(
            align.ObjectId,
            insertPoint
            );

          // Each new view is placed at insertPoint, and then the point moves up by 1.5 times that
          // view's height, with X kept and Z set to 0. For example, extents from Y 100 to 180 give
          // a height of 80, so the next view starts 120 units higher.
          var pvEntity = tr.GetObject(profileViewId, OpenMode.ForRead) as Entity;
          double newX = insertPoint.X;
          double newYScale = 1.5;
          double newY = insertPoint.Y + (pvEntity.GeometricExtents.MaxPoint.Y - pvEntity.GeometricExtents.MinPoint.Y) * newYScale;
          insertPoint = new Point3d(newX, newY, 0.0);
        }
        catch (System.Exception ex)
        {
          // A failure on one alignment is only logged, and the loop goes on with the next
          // alignment.
          _logSrv.Err(ex.Message ?? "");
        }
      }

      // Commits once, after all checked alignments have been processed.
      if (createdTr)
        tr.Commit();
    }
    finally
    {
      if (createdTr)
        tr?.Dispose();
    }


    // Reports OK to the code that opened the dialog.
    DialogResult = System.Windows.Forms.DialogResult.OK;
    ((System.Windows.Window)Window).Close();
  }

  bool Execute_CanExecute(object? a) => true;

  void Cancel_Execute(object? a)
  {
    // Reports Cancel to the code that opened the dialog; nothing is written to the drawing.
    DialogResult = System.Windows.Forms.DialogResult.Cancel;
    ((System.Windows.Window)Window).Close();
  }

  bool Cancel_CanExecute(object? a) => true;

  void Help_Execute(object? a)
  {
    try
    {
      // The help RTF path comes from the IO service. Any failure while loading or showing help is
      // logged and shown as a warning instead of being thrown.
      string rtfUri = _ioSrv.GetHelpCmdRtfFile("FastProfiles.rtf");
      HelpCmdVM vm = new(rtfUri)
      {
        Title = "Nápověda " + GetDialogTitle()
      };
      _plSrv.ShowHelpCmd(vm);
    }
    catch (System.Exception ex)
    {
      _logSrv.Err(ex.Message + " Source:" + SD.APP_NAME);
      _dlgSrv.ShowWrn(GetDialogTitle() + " - chyba", ex.Message ?? "");
    }
  }

  bool Help_CanExecute(object? a) => true;

  public void WriteSettings()
  {
    // Serializes the current Settings into FastProfilesSettings.data in the user application data
    // folder that the constructor resolved.
    _ioSrv.Write<FastProfilesSettingsM>(Settings, _dialogFile);
  }
  #endregion


  public override string GetDialogTitle()
  {
    return $"{Title} {Version}";
  }
}
