/*
 * Places marker blocks and vertical layer-name labels inside Civil 3D profile views and section
 * views, wherever objects on chosen layers cross the view's alignment or sample line. The
 * constructor loads the drawing's collections and disables the profile or section path when
 * profiles, surfaces, views or layers are missing. It then merges saved settings from a data file.
 * A run command hides the window, asks the user to pick views, and for each view and each checked
 * layer finds the crossings in plan. Each crossing is turned into a station or offset plus an
 * elevation, and a block reference and a DBText are appended through one transaction. Settings are
 * written back after every run.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Commands.Objects2Sections;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Common;
using SyroVel.PL.Models.Objects2Sections;
using SyroVel.Core.MVVM;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ComboBox = System.Windows.Controls.ComboBox;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using MessageBox = System.Windows.MessageBox;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Section = Autodesk.Civil.DatabaseServices.Section;

namespace SyroVel.PL.ViewModels;

/// <summary>
/// ViewModel for the Objects To Sections Window
/// </summary>
public class Objects2SectionsVM : BaseDialogVM, ICommandInfo
{
    /// <summary>
    /// Appended to SD.APP_NAME to form the initial Title; GetDialogTitle later adds the version
    /// after it.
    /// </summary>
    private const string WINDOW_TITLE = " - Objects To Sections";
    /// <summary>
    /// File name that the constructor joins to the application data folder; DefineControlValues
    /// reads it when present and creates it with defaults otherwise.
    /// </summary>
    private const string FOLDER_NAME_TO_SAVE_DATA = "Objects2SectionsSettings.data";
    private const string ERASE_PREVIOUS_DATA_FAILURE = "Erase previous data failure ";
    private const string APPLY_FAILURE = "Apply failure ";
    private const string APPLY2_FAILURE = "Apply2 failure ";
    private const string SELECT_LAYERS_MSG = "Select layer(s) before click OK";
    private const string GRID_NODE = "GridNode";
    private const string TEXT_STYLE_NAME = "Civil3dIL_simhebFont";
    private const string SELECT_PROFILE_VIEW_MSG = "Select Profile View Object(s):";
    private const string SELECT_SECTION_VIEW_MSG = "Select Section View Object(s):";
    private const string PROFILE_VIEW_DXF_NAME = "AECC_PROFILE_VIEW";
    private const string SECTION_VIEW_DXF_NAME = "AECC_GRAPH_SECTION_VIEW";

    /// <summary>
    /// Full path of the settings file, fixed in the constructor and used by every save: the three
    /// run commands and WriteSettings.
    /// </summary>
    private readonly string _settingsDataFullName;
    private Style _style;
    private Version _version;
    private Objects2SectionsCollectionsM _collections;
    private string _selectedBlock_SearchText;
    private TabItem _selectedTab;
    private bool _profileBtnVisibility;
    /// <summary>
    /// Starts true, so the section button shows before any tab is picked; SelectedTabControl keeps
    /// this flag and ProfileBtnVisibility opposite.
    /// </summary>
    private bool _sectionBtnVisibility = true;
    private Objects2SectionsSettingsM _settings;
    private bool _isHelpEnabled;
    /// <summary>
    /// Backing fields of IsToProfileViewEnabled and IsToSectionViewEnabled; they start true and
    /// only ControlValidation turns them off in this class.
    /// </summary>
    private bool _isValidPView = true;
    private bool _isValidSView = true;
    private RelayCommand<object>? _helpCmd;
    private RelayCommand<object>? _urlOpenCmd;
    /// <summary>
    /// Set once the user answers Yes to the outside-of-view warning. After that, neither process
    /// method asks again for as long as this instance lives, for every view and layer, profile or
    /// section alike.
    /// </summary>
    private bool _isOutsideWarningAccepted;

    /// <summary>
    /// Text to display as the window's title
    /// </summary>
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
    /// Starts as the application name plus WINDOW_TITLE; GetDialogTitle builds on this value.
    /// </summary>
    private string _title = SD.APP_NAME + WINDOW_TITLE;

    /// <summary>
    /// Fomr style defined in app.xaml
    /// </summary>
    public Style Style { get => _style; set => _style = value; }

    /// <summary>
    /// Programm version defined in file *.cs
    /// </summary>
    public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); } }

    /// <summary>
    /// Window Height
    /// </summary>
    public double Height { get => _h; set { SetProperty(ref _h, value); OnPropertyChanged(nameof(Height)); } }
    /// <summary>
    /// Height and MinHeight share 710, and Width and MinWidth share 400, so the window opens at its
    /// minimum size.
    /// </summary>
    private double _h = 710;

    /// <summary>
    /// Window width
    /// </summary>
    public double Width { get => _w; set { SetProperty(ref _w, value); OnPropertyChanged(nameof(Width)); } }
    private double _w = 400;

    /// <summary>
    /// Windows minimum height
    /// </summary>
    public double MinHeight { get => _mh; set { SetProperty(ref _mh, value); OnPropertyChanged(nameof(MinHeight)); } }
    private double _mh = 710;

    /// <summary>
    /// Windows minimum width
    /// </summary>
    public double MinWidth { get => _mw; set { SetProperty(ref _mw, value); OnPropertyChanged(nameof(MinWidth)); } }
    private double _mw = 400;

    /// <summary>
    /// Property, which contained collections for all ComboBox controls on the UI
    /// </summary>
    public Objects2SectionsCollectionsM Collections
    { get => _collections; set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); } }

    /// <summary>
    /// Search text on ComboBox for BlockM view
    /// </summary>
    public string SelectedBlock_SearchText
    {
        get
        {
            return _selectedBlock_SearchText;
        }
        set
        {
            // The equality check skips SetProperty and the extra notification when the text has
            // not changed.
            if (_selectedBlock_SearchText != value)
            {
                SetProperty(ref _selectedBlock_SearchText, value);
                OnPropertyChanged(nameof(SelectedBlock_SearchText));
            }
        }
    }

    /// <summary>
    ///  Selected Tab Text
    /// </summary>
    public TabItem SelectedTabControl
    {
        get
        {
            return _selectedTab;
        }
        set
        {
            SetProperty(ref _selectedTab, value);
            OnPropertyChanged(nameof(SelectedTabControl));

            // The tab is told apart only by its header text. Exactly "PROFILE" shows the profile
            // button, and any other header shows the section button, so the two flags are always
            // opposite after a tab change.
            if (_selectedTab.Header.ToString() == "PROFILE")
            {
                ProfileBtnVisibility = true;
                SectionBtnVisibility = false;
            }
            else
            {
                ProfileBtnVisibility = false;
                SectionBtnVisibility = true;
            }
        }
    }

    /// <summary>
    /// Property, which contained profile button visibility, because we need to change name to Button's ContentControl
    /// </summary>
    public bool ProfileBtnVisibility
    {
        get { return _profileBtnVisibility; }
        set
        {
            SetProperty(ref _profileBtnVisibility, value);
            OnPropertyChanged(nameof(ProfileBtnVisibility));
        }
    }

    /// <summary>
    /// Property, which contained Section button visibility, because we need to change name to Button's
    /// ContentControl
    /// </summary>
    public bool SectionBtnVisibility
    {
        get { return _sectionBtnVisibility; }
        set
        {
            SetProperty(ref _sectionBtnVisibility, value);
            OnPropertyChanged(nameof(SectionBtnVisibility));
        }
    }

    /// <summary>
    /// Property, which contained settings, which you can change on the UI
    /// </summary>
    public Objects2SectionsSettingsM Settings
    {
        get { return _settings; }
        set
        {
            SetProperty(ref _settings, value);
            OnPropertyChanged(nameof(Settings));
        }
    }

    /// <summary>
    /// Property, which contained window Help button
    /// visible or collapsed
    /// </summary>
    public bool IsHelpEnabled
    {
        get { return _isHelpEnabled; }
        set
        {
            SetProperty(ref _isHelpEnabled, value);
            OnPropertyChanged(nameof(IsHelpEnabled));
        }
    }
    /// <summary>
    /// ControlValidation sets this false when profile placement lacks profiles, profile views or
    /// layers; no code in this class sets it back to true.
    /// </summary>
    public bool IsToProfileViewEnabled
    {
        get { return _isValidPView; }
        set
        {
            SetProperty(ref _isValidPView, value);
            OnPropertyChanged(nameof(IsToProfileViewEnabled));
        }
    }
    public bool IsToSectionViewEnabled
    {
        get { return _isValidSView; }
        set
        {
            SetProperty(ref _isValidSView, value);
            OnPropertyChanged(nameof(IsToSectionViewEnabled));
        }
    }

    private string _sectionLabelErrorMsg;
    private string _profileLabelErrorMsg = "";
    /// <summary>
    /// Holds ControlValidation's reasons for the section path; after an empty layer choice,
    /// OnToSectionView replaces it with the selection message.
    /// </summary>
    public string SectionLabelErrorMsg
    {
        get { return _sectionLabelErrorMsg; }
        set
        {
            SetProperty(ref _sectionLabelErrorMsg, value);
            OnPropertyChanged(nameof(SectionLabelErrorMsg));
        }
    }
    public string ProfileLabelErrorMsg
    {
        get { return _profileLabelErrorMsg; }
        set
        {
            SetProperty(ref _profileLabelErrorMsg, value);
            OnPropertyChanged(nameof(ProfileLabelErrorMsg));
        }
    }

    /// <summary>
    /// Order matters. The commands exist before the view binds, and the settings path is set before
    /// DefineControlValues reads or writes it. _collections must be loaded before ControlValidation
    /// and DefineControlValues, which both read it. Any failure is logged and rethrown as a plain
    /// Exception carrying only the message, so no view model is produced.
    /// </summary>
    public Objects2SectionsVM(Version version)
    {
        // Set properties
        _version = version;
        InitializeRelayCommands();

        try
        {
            // Joins the application data folder from Utils.AppPath with the settings file name.
            _settingsDataFullName = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, FOLDER_NAME_TO_SAVE_DATA) ?? "";
            WindowTitle = GetDialogTitle();
            // One object holds every drawing collection (layers, blocks, profiles, surfaces) that
            // the combo boxes, the validation and the settings merge read.
            _collections = _c3dSrv.GetObjects2SectionsData();
            ControlValidation();
            DefineControlValues();
        }
        catch (Exception ex)
        {
            _logSrv.Err("Objects2SectionsVM: " + ex.Message);
            throw new Exception(ex.Message);
        }

        IsHelpEnabled = false;
    }

    /// <summary>
    /// When the settings file exists, defaults are built from the current drawing and then overlaid
    /// with the saved values. Each saved choice is matched by name against what the drawing has
    /// now, so a block, profile, surface or layer that is gone falls back to the first available
    /// item or to the NONE block. Without a file, defaults are used with profile elevation switched
    /// on, and the file is written at once so the next opening takes the first branch.
    /// </summary>
    private void DefineControlValues()
    {
        try
        {
            var p = _settingsDataFullName;
            var file = new System.IO.FileInfo(p);
            if (file.Exists)
            {
                var dataFromFile = _ioSrv.Read<Objects2SectionsSettingsM>(p);

                Settings = Objects2SectionsSettingsM.GetDefaults(_collections);
                Settings.LayerColl = DefineLayerCollection(_collections.LayerColl, dataFromFile.LayerColl);
                Settings.SelectedBlock = DefineBlockName(_collections.BlockColl, dataFromFile.SelectedBlock);
                // The search text goes to the backing field, seeding the block combo's text from
                // the chosen block without raising a change notification.
                _selectedBlock_SearchText = Settings.SelectedBlock.Name;
                Settings.SelectedProfile = DefineProfileName(_collections.ProfileColl, dataFromFile.SelectedProfile);
                Settings.SelectedSurface = DefineSurfaceName(_collections.SurfaceColl, dataFromFile.SelectedSurface);
                // Flags and numbers are copied as saved, without any check against the current
                // drawing.
                Settings.IsUseProfileElevation = dataFromFile.IsUseProfileElevation;
                Settings.IsErasePrevious = dataFromFile.IsErasePrevious;
                Settings.IsProfileUseUserElevation = dataFromFile.IsProfileUseUserElevation;
                Settings.IsUseSectionSurfaceElevation = dataFromFile.IsUseSectionSurfaceElevation;
                Settings.IsSectionUseUserElevation = dataFromFile.IsSectionUseUserElevation;
                Settings.VerticalOffset = dataFromFile.VerticalOffset;
                Settings.SectionOffset = dataFromFile.SectionOffset;
                Settings.ProfileElevation = dataFromFile.ProfileElevation;
                Settings.SectionElevation = dataFromFile.SectionElevation;
            }

            else
            {
                // Initialize settings
                _settings = Objects2SectionsSettingsM.GetDefaults(_collections);
                Settings.LayerColl = DefineLayerCollection(_collections.LayerColl, null);
                _settings.SelectedBlock = DefineBlockName(_collections.BlockColl, null);
                _selectedBlock_SearchText = Settings.SelectedBlock.Name;
                _settings.IsUseProfileElevation = true;
                _ioSrv.Write(_settings, p);
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err("DefineControlValues: " + ex.Message);
            throw new Exception(ex.Message);
        }

    }

    /// <summary>
    /// Builds one reason string per path and disables the matching button for each missing
    /// precondition, and the reasons accumulate. For example, a drawing with profiles and layers
    /// but no profile views ends with "Profile: No Profile Views found. " and
    /// IsToProfileViewEnabled false. An empty layer list disables both paths. The messages are
    /// written to the backing fields, not through the properties.
    /// </summary>
    private void ControlValidation()
    {
        try
        {
            _profileLabelErrorMsg = "Profile: ";
            _sectionLabelErrorMsg = "Section: ";

            if (_collections.ProfileColl.Count == 0)
            {
                IsToProfileViewEnabled = false;
                _profileLabelErrorMsg += "No existing surfaces found. ";
            }

            if (_collections.SurfaceColl.Count == 0)
            {
                IsToSectionViewEnabled = false;
                _sectionLabelErrorMsg += "No existing surfaces found. ";
            }

            // Section and profile views are counted from the drawing through the service, not
            // taken from _collections.
            if (_c3dSrv.GetAllSectionViews().Count == 0)
            {
                IsToSectionViewEnabled = false;
                _sectionLabelErrorMsg += "No Section Views found. ";
            }

            if (_c3dSrv.GetAllProfileViews().Count == 0)
            {
                IsToProfileViewEnabled = false;
                _profileLabelErrorMsg += "No Profile Views found. ";
            }

            if (_collections.LayerColl.Count == 0)
            {
                IsToProfileViewEnabled = false;
                IsToSectionViewEnabled = false;
                _profileLabelErrorMsg += "No Layers found. ";
                _sectionLabelErrorMsg += "No Layers found. ";
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err("ControlValidation: " + ex.Message);
            throw new Exception(ex.Message);
        }

    }

    #region Commands
    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand? SelectAllCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand? UnSelectAllCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand<object>? ToProfileViewCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand<object>? ToSectionViewCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand<object>? ExecuteCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public RelayCommand<object>? CancelCmd { get; private set; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public override RelayCommand<object>? HelpCmd { get => _helpCmd; set => _helpCmd = value; }

    /// <summary>
    /// Contain click result
    /// </summary>
    public override RelayCommand<object>? UrlOpenCmd { get => _urlOpenCmd; set => _urlOpenCmd = value; }
    #endregion

    #region Command Methods
    /// <summary>
    /// Wires each command to its handler and its can-execute check; every can-execute method here
    /// returns true.
    /// </summary>
    private void InitializeRelayCommands()
    {
        SelectAllCmd = new(OnSelectAll, CanAlwaysExecute);
        UnSelectAllCmd = new(OnUnSelectAll, CanUnSelectAll);
        ToProfileViewCmd = new(OnToProfileView, CanToProfileView);
        ToSectionViewCmd = new(OnToSectionView, CanToSectionView);
        ExecuteCmd = new(OnExecute, CanExecute);
        CancelCmd = new(OnCancel, CanCancel);
        HelpCmd = new(OnHelp, CanHelp);
    }

    /// <summary>
    /// Checks every layer in Settings.LayerColl, the list that the run commands read to build their
    /// layer names.
    /// </summary>
    private void OnSelectAll()
    {
        foreach (var layer in Settings.LayerColl)
        {
            layer.IsChecked = true;
        }
    }

    private bool CanAlwaysExecute()
    {
        return true;
    }

    /// <summary>
    /// Clears the check on every layer, which makes the next run stop at the empty-selection
    /// message.
    /// </summary>
    private void OnUnSelectAll()
    {
        foreach (var layer in Settings.LayerColl)
        {
            layer.IsChecked = false;
        }
    }

    private bool CanUnSelectAll()
    {
        return true;
    }

    /// <summary>
    /// Collects the titles of the checked layers in list order, and an empty result stops here with
    /// a label message. Otherwise the window hides so the drawing can take the view selection
    /// prompt, and the placement runs. The settings, including the checked layers, are then saved
    /// and the dialog closes with OK, even when the user cancelled the pick or placement stopped
    /// early.
    /// </summary>
    private void OnToSectionView(object p)
    {
        List<string> names = new List<string>();
        bool anyChecked = false;
        foreach (var item in Settings.LayerColl)
        {
            if (item.IsChecked)
            {
                anyChecked = true;
                names.Add(item.Title);
            }
        }
        if (!anyChecked)
        {
            // The warning shows the message and leaves the button as it is, so it can be clicked
            // again once a layer is checked.
            this.SectionLabelErrorMsg = "Select layer(s) before click OK";
            return;
        }
        this.Window.Hide();
        ToSectionView(ref names);
        _ioSrv.Write(this.Settings, _settingsDataFullName);
        DialogResult = DialogResult.OK;
        Window.Close();

    }

    private bool CanToSectionView(object p)
    {
        return true;
    }

    /// <summary>
    /// Same flow as OnToSectionView but for profile views; the empty-layer message goes to
    /// ProfileLabelErrorMsg.
    /// </summary>
    private void OnToProfileView(object p)
    {
        List<string> names = new List<string>();
        bool anyChecked = false;
        foreach (var item in Settings.LayerColl)
        {
            if (item.IsChecked)
            {
                anyChecked = true;
                names.Add(item.Title);
            }
        }
        if (!anyChecked)
        {
            this.ProfileLabelErrorMsg = "Select layer(s) before click OK";
            return;
        }
        this.Window.Hide();
        ToProfileView(ref names);
        _ioSrv.Write(this.Settings, this._settingsDataFullName);
        DialogResult = DialogResult.OK;
        Window.Close();

    }

    private bool CanToProfileView(object p)
    {
        return true;
    }

    /// <summary>
    /// Runs the section-view placement like OnToSectionView, but reports an empty layer choice in a
    /// message box instead of the label.
    /// </summary>
    private void OnExecute(object p)
    {
        List<string> names = new List<string>();
        bool anyChecked = false;
        foreach (var item in Settings.LayerColl)
        {
            if (item.IsChecked)
            {
                anyChecked = true;
                names.Add(item.Title);
            }
        }
        if (!anyChecked)
        {
            _dlgSrv.ShowMsg(Title, "No layers selected.");
            return;
        }

        this.Window.Hide();
        ToSectionView(ref names);
        _ioSrv.Write(this.Settings, this._settingsDataFullName);
        DialogResult = DialogResult.OK;
        Window.Close();
    }
    private bool CanExecute(object p) { return true; }
    /// <summary>
    /// Closes with Cancel without saving, so changes made in the window since it opened are not
    /// written to the settings file.
    /// </summary>
    private void OnCancel(object p)
    {
        DialogResult = DialogResult.Cancel;
        Window.Close();
    }
    private bool CanCancel(object p) { return true; }
    #endregion

    /// <summary>
    /// Loads the help RTF through the IO service and shows it in a help window titled after this
    /// dialog; failures are logged and shown as a warning, and this dialog stays open.
    /// </summary>
    private void OnHelp(object p)
    {
        try
        {
            var x = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("Objects2SectionsHelp.rtf"));
            x.Title = "Help for " + GetDialogTitle();
            _plSrv.ShowHelpCmd(x);
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }
    }
    private bool CanHelp(object p) { return true; }
    /// <summary>
    /// Save Object2Sections Settings to *.json file
    /// </summary>
    /// <exception cref="Exception"></exception>
    public void WriteSettings()
    {
        // Writes the current Settings to the same file that DefineControlValues reads; exceptions
        // from the IO service are not caught here.
        _ioSrv.Write(this.Settings, this._settingsDataFullName);
    }

    /// <summary>
    /// Get dialog title
    /// </summary>
    /// <returns></returns>
    public override string GetDialogTitle()
    {
        // Example: a Title of "App - Objects To Sections" with Version 2.1 gives "App - Objects To
        // Sections 2.1".
        return $"{Title} {Version}";
    }

    #region View Methods Blocks To Sections

    /// <summary>
    /// Method, which obtain all needed information from source object blocks and write it to target Sections objects
    /// </summary>
    private void ToSectionView(ref List<string> layerName)
    {
        // Prompts in the drawing and keeps only section view objects by their DXF name; null
        // (cancel or error) or an empty pick ends the run with nothing changed.
        ObjectId[]? selection = CreateSelectionSet("Select Section View Object(s):", "AECC_GRAPH_SECTION_VIEW");
        if (selection == null || selection.Length == 0)
        {
            return;
        }

        Transaction tr;
        bool ownsTransaction;
        // ownsTransaction reports whether this call owns the transaction; commit happens only then.
        tr = _c3dSrv.StartTransaction(out ownsTransaction, false);
        try
        {
            // The block table is opened only to locate the record that receives new entities; that
            // record is opened for write and passed to the process method as modelSpace.
            var bt = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
            using (var btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
            {
                {
                    try
                    {
                        // Each picked view is handled once per checked layer, so two views and
                        // three layers give six ProcessToSectionView calls; objects that are not
                        // section views are skipped.
                        foreach (ObjectId id in selection)
                        {
                            // Get section view
                            SectionView sectionView = tr.GetObject(id, OpenMode.ForWrite) as SectionView;
                            if (sectionView != null)
                            {
                                foreach (string layer in layerName)
                                {
                                    ProcessToSectionView(tr, btr, sectionView, layer, out bool sw);
                                    // A No on the outside-of-view warning sets sw, and returning
                                    // here skips the commit below for every remaining view and
                                    // layer.
                                    if (sw) return;
                                }
                            }
                        }

                        if (ownsTransaction)
                        {
                            tr.Commit();
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; the method returns without committing, and the
                        // calling command still saves settings and closes.
                        _logSrv.Err("ToSectionView: " + ex.Message);
                        return;
                    }
                };
            }
        }
        finally
        {
            tr?.Dispose();
        }
    }

    /// <summary>
    /// Method, which obtain all needed information from source object blocks and write it to target Profile objects
    /// </summary>
    private void ToProfileView(ref List<string> layerName)
    {
        // Prompts for profile views by their DXF name; a null result, from a cancel or an error,
        // ends the run with nothing changed.
        ObjectId[]? selection = CreateSelectionSet("Select Profile View Object(s):", "AECC_PROFILE_VIEW");
        if (selection == null || selection.Length < 0)
        {
            return;
        }
        Transaction tr;
        bool ownsTransaction;

        // Same transaction rule as ToSectionView: the commit happens only when this call started
        // the transaction.
        tr = _c3dSrv.StartTransaction(out ownsTransaction, false);
        try
        {
            var bt = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
            using (var btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
            {
                {
                    try
                    {
                        // Each profile view is processed for every checked layer in turn; a No on
                        // the outside warning stops all remaining views and layers.
                        foreach (ObjectId id in selection)
                        {
                            // Get profile view
                            ProfileView pv = tr.GetObject(id, OpenMode.ForWrite) as ProfileView;
                            if (pv != null)
                            {
                                foreach (string layer in layerName)
                                {
                                    ProcessToProfileView(tr, btr, pv, layer, out bool sw);
                                    if (sw) return;
                                }
                            }
                        }

                        if (ownsTransaction)
                        {
                            tr.Commit();
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        _logSrv.Err("ToProfileView: " + ex.Message);
                        return;
                    }
                };
            }
        }
        finally
        {
            tr?.Dispose();
        }
    }

    /// <summary>
    /// Finds where objects on one layer cross the view's alignment and turns each crossing into a
    /// station and elevation. Crossings within the view's station range get a block reference and a
    /// vertical text label. workDone becomes true only when the user declines the outside-of-view
    /// warning, which tells the caller to stop.
    /// </summary>
    private void ProcessToProfileView(Transaction transaction, BlockTableRecord modelSpace, ProfileView profileView, string layerName, out bool workDone)
    {
        workDone = false;
        ObjectId blockId = ObjectId.Null;
        // The tag identifies one layer in one view; for layer "pipes" in view "PV1" it is
        // "OBjectsToSections$0$PIPES$0$PV1". It becomes the XData string on every entity placed
        // here and, with the NONE block, also the name of the generated block definition.
        string blockName = "OBjectsToSections$0$" + layerName.ToUpper() + "$0$" + profileView.Name;

        try
        {
            ResultBuffer outData = new ResultBuffer();

            // The "BlockName" application has to be registered before XData can use it as its
            // application name.
            WriteRegApp("BlockName");
            if (Settings.IsErasePrevious)
            {
                // With IsErasePrevious, entities already tagged with this exact string under the
                // "BlockName" application are erased, so a rerun for the same layer and view
                // replaces its labels. The first call filters by an application named after the
                // tag itself.
                ErasePreviousData(blockName, "");
                ErasePreviousData("BlockName", blockName);
            }

            // This one buffer is attached to both the block reference and the text of every
            // crossing, pairing the application "BlockName" with the tag string.
            outData.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "BlockName"));
            outData.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, blockName));

            // The NONE sentinel from DefineBlockName means no block was chosen, and TurnOnCS then
            // builds or reuses a default marker definition named after the tag.
            if (string.Compare(Settings.SelectedBlock.Name, "System.Windows.Controls.ComboBoxItem: NONE") == 0)
            {
                blockId = TurnOnCS(blockName, layerName);
            }
            else
            {
                // FindBlockByName returns ObjectId.Null when the name is missing from the block
                // table.
                blockId = FindBlockByName(Settings.SelectedBlock.Name);
            }

            // Get alignment
            Alignment alignment = transaction.GetObject(profileView.AlignmentId, OpenMode.ForRead) as Alignment;
            // A view whose alignment cannot be read as an Alignment produces nothing for this
            // layer.
            if (alignment == null) return;

            // Get intersection point Colection
            Point3dCollection point3dCollection = GetIntersectionPoint3dCollection(transaction, modelSpace, alignment, layerName);
            if (point3dCollection == null) return;

            Point2dCollection point2dCollection;
            // The selected profile name is passed only with IsUseProfileElevation. Otherwise the
            // default "none" is used, so no profile matches unless one is named "none" (ignoring
            // case), and each point keeps the Z of its 3D crossing.
            if (Settings.IsUseProfileElevation) point2dCollection = GetProfileView2dCollection(transaction, modelSpace, point3dCollection, profileView, alignment, Settings.SelectedProfile.Name);
            else point2dCollection = GetProfileView2dCollection(transaction, modelSpace, point3dCollection, profileView, alignment);

            // Enchanced Point 2d Collection
            var iterator = point2dCollection.GetEnumerator();

            while (iterator.MoveNext())
            {
                Point2d p2d = iterator.Current;
                // X is the station; crossings before StationStart or after StationEnd are skipped,
                // and both ends count as inside.
                if (p2d.X >= profileView.StationStart & p2d.X <= profileView.StationEnd)
                {

                    double azimuthElevation = p2d.Y;
                    bool writeData = false;
                    if (Settings.IsUseProfileElevation)
                    {
                        // The setting goes through ToString and TryParse, so a value that does not
                        // parse leaves the offset at 0. Example: a profile elevation of 102.3 with
                        // a VerticalOffset of 1.5 places the block at 103.8.
                        double.TryParse(Settings.VerticalOffset.ToString(), out double newVerticalOffset);
                        azimuthElevation = p2d.Y + newVerticalOffset;
                        writeData = true;
                    }
                    else if (Settings.IsProfileUseUserElevation)
                    {
                        double.TryParse(Settings.ProfileElevation.ToString(), out double newProfileElevation);
                        azimuthElevation = newProfileElevation;
                        writeData = true;
                    }
                    else
                    {
                        // Without a profile or user elevation, a Y of exactly 0 is treated as
                        // having no elevation, and the block goes to mid-height of the view; with
                        // ElevationMin 100 and ElevationMax 120 that is 110.
                        if (p2d.Y == 0)
                            azimuthElevation = (profileView.ElevationMin + profileView.ElevationMax) * 0.5;
                        else
                            azimuthElevation = p2d.Y;
                        writeData = true;
                    }

                    if (writeData)
                    {
                        // AddTextStyle runs for every placed label but adds the style only the
                        // first time; if the style still cannot be found, the drawing's current
                        // text style is used.
                        AddTextStyle();
                        ObjectId worldArialStyleId = _c3dSrv.TextStyleID("Civil3dIL_simhebFont");
                        if (worldArialStyleId == ObjectId.Null)
                            worldArialStyleId = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Textstyle;

                        double x1 = 0;
                        double y1 = 0;

                        // Converts the station and elevation to drawing coordinates inside the
                        // view; the block and label are placed there, not at the crossing in plan.
                        profileView.FindXYAtStationAndElevation(p2d.X, azimuthElevation, ref x1, ref y1);
                        Point2d insPoint2d = new Point2d(x1, y1);
                        
                        // Check if the block is inside the profile view's bounding box
                        var profileViewExtents = profileView.GeometricExtents;
                        // The bounds come from the view's geometric extents. The first point
                        // outside prompts once: No stops this and all further processing, while
                        // Yes sets the flag so later points outside are placed without asking.
                        if (!_isOutsideWarningAccepted)
                        {
                            if (!IsPointInsideProfileView(x1, y1, 
                                profileViewExtents.MaxPoint.X, profileViewExtents.MaxPoint.Y, 
                                profileViewExtents.MinPoint.X, profileViewExtents.MinPoint.Y))
                            {
                                var result = _dlgSrv.ShowWrn("Warning",
                                        "Some of blocks are outside of profile view." +
                                        "\n\t\tContinue (Yes) or Terminate?",MessageBoxButtons.YesNo);
                                if (result == DialogResult.No)
                                {
                                    workDone = true;
                                    return;
                                }
                                _isOutsideWarningAccepted = true;
                            }
                        }

                        Point3d o3dBl = new Point3d(insPoint2d.X, insPoint2d.Y, 0);
                        // The drawing scale from the Civil document settings sets the block's
                        // uniform scale and the text height; with a scale of 50 the text is 75
                        // high.
                        double drawingScale = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
                        var br = new BlockReference(o3dBl, blockId)
                        {
                            Rotation = 0,
                            ScaleFactors = new Scale3d(drawingScale, drawingScale, drawingScale)
                        };
                        // The block and the text go on the processed layer itself, so they follow
                        // that layer's visibility and ByLayer colour.
                        br.Layer = layerName;
                        br.XData = outData;
                        BlockReference? blockReference = br;
                        modelSpace.AppendEntity(blockReference);
                        transaction.AddNewlyCreatedDBObject(blockReference, true);
                        // With left-middle justification the text is anchored by AlignmentPoint,
                        // set 1.5 times the drawing scale to the left of the insertion point; the
                        // quarter-turn rotation makes it read upward.
                        DBText dbText = new DBText
                        {
                            TextStyleId = worldArialStyleId,
                            TextString = layerName,
                            Position = o3dBl,
                            HorizontalMode = TextHorizontalMode.TextLeft,
                            VerticalMode = TextVerticalMode.TextVerticalMid,
                            Height = drawingScale * 1.5,
                            AlignmentPoint = new Point3d(insPoint2d.X - drawingScale * 1.5, insPoint2d.Y, 0)
                        };
                        dbText.Layer = layerName;
                        dbText.Rotation = Math.PI / 2;
                        dbText.XData = outData;
                        var txt = dbText;
                        modelSpace.AppendEntity(txt);
                        transaction.AddNewlyCreatedDBObject(txt, true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends this layer and view with a log entry and a warning; workDone
            // stays false, so the caller goes on with the next layer.
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }
    }

    /// <summary>
    /// Section counterpart of ProcessToProfileView. Objects on the layer are intersected with the
    /// sample line in plan, and each crossing becomes an offset and a surface elevation. Crossings
    /// within the view's offset range receive a block and a vertical label. This method has no
    /// catch of its own, so its exceptions reach ToSectionView and end the whole run.
    /// </summary>
    private void ProcessToSectionView(Transaction transaction, BlockTableRecord modelSpace, SectionView sectionView, string layerName, out bool workDone)
    {
        workDone = false;
        ObjectId blockId = ObjectId.Null;
        string blockName = "OBjectsToSections$0$" + layerName.ToUpper() + "$0$" + sectionView.Name;
        // The generated default block is named without the view name, so all section views share
        // one definition per layer, while the XData tag still includes the view name.
        string sublockName = "OBjectsToSections$0$" + layerName.ToUpper();
        ResultBuffer outData = new ResultBuffer();

        WriteRegApp("BlockName");
        if (Settings.IsErasePrevious)
        {
            ErasePreviousData(blockName, "");
            ErasePreviousData("BlockName", blockName);
        }

        outData.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "BlockName"));
        outData.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, blockName));

        // Ignoring case, the NONE sentinel selects the generated block named sublockName.
        if (string.Compare(Settings.SelectedBlock.Name, "System.Windows.Controls.ComboBoxItem: NONE", StringComparison.OrdinalIgnoreCase) == 0)
        {
            blockId = TurnOnCS(sublockName, layerName);
        }
        else
        {
            blockId = FindBlockByName(Settings.SelectedBlock.Name);
        }

        // Get sample lines
        SampleLine sampleLine = transaction.GetObject(sectionView.SampleLineId, OpenMode.ForRead) as SampleLine;
        // A view whose sample line cannot be read as a SampleLine produces nothing.
        if (sampleLine == null)
            return;

        // Get sample line group Id and then get Sample Line Group
        ObjectId sampleLineGroupId = sampleLine.GroupId;

        SampleLineGroup sampleLineGroup = (SampleLineGroup)transaction.GetObject(sampleLineGroupId, OpenMode.ForRead);

        Alignment sampleLineGroupAlignment = null;
        CivilDocument civilDoc = CivilApplication.ActiveDocument;

        // Scans every alignment in the drawing for the one owning this sample line group. If
        // several list it, the last one wins; if none does, null is passed on.
        for (int k = 0; k < civilDoc.GetAlignmentIds().Count; k++)
        {
            ObjectId al = civilDoc.GetAlignmentIds()[k];

            if (al != ObjectId.Null)
            {
                Alignment alignment = al.GetObject(OpenMode.ForRead) as Alignment;

                foreach (ObjectId sid in alignment.GetSampleLineGroupIds())
                {
                    if (sid == sampleLineGroupId)
                        sampleLineGroupAlignment = alignment;
                }
            }
        }

        Point3dCollection point3dCollectionSampleLine = new Point3dCollection();

        // The sample line's vertices, in order, become a simple open 2D polyline used only as
        // geometry for intersection tests; it is never added to the drawing.
        foreach (SampleLineVertex? slv in sampleLine.Vertices)
        {
            point3dCollectionSampleLine.Add(slv.Location);
        }
        Polyline2d polDef = new Polyline2d(
        Poly2dType.SimplePoly,
        point3dCollectionSampleLine,
        0,
        false,
        0,
        0,
        null);
        // Get sectionview extents
        var extents = sectionView.GeometricExtents;

        // Convert to XY - model point
        double newX = 0;
        double newY = 0;
        // The corners of the view's extents are converted back to offset and elevation, and only
        // the offsets are used, as the range a crossing must fall in; newX and newY are reused for
        // the second corner.
        sectionView.FindOffsetAndElevationAtXY(extents.MinPoint.X, extents.MinPoint.Y, ref newX, ref newY);
        Point2d newPointMin = new Point2d(newX, newY);

        sectionView.FindOffsetAndElevationAtXY(extents.MaxPoint.X, extents.MaxPoint.Y, ref newX, ref newY);
        Point2d newPointMax = new Point2d(newX, newY);

        //get interception points
        Point3dCollection point3dCollection = GetSectionIntersectionPoint3dCollection(transaction, modelSpace, polDef, layerName);

        // The selected surface name decides both which surface gives the elevations and which
        // sections contribute points.
        Point2dCollection point2dCollectionProfileView = GetPoint2dCollectionSectionView(transaction, modelSpace, point3dCollection, sampleLine, sampleLineGroupAlignment, sectionView, Settings.SelectedSurface.Name);

        // Enchanced Point 2d Collection
        var iterator = point2dCollectionProfileView.GetEnumerator();

        while (iterator.MoveNext())
        {
            Point2d p2d = iterator.Current;
            if (p2d.X >= newPointMin.X && p2d.X <= newPointMax.X)
            {
                double elev = p2d.Y;
                // There is no fallback here: when neither surface nor user elevation is chosen, sw
                // stays false and no block is placed for that crossing.
                bool sw = false;
                double offsetElevation = 0;
                if (Settings.IsUseSectionSurfaceElevation)
                {
                    // Example: a surface elevation of 50.2 with a SectionOffset of 0.8 places the
                    // block at 51.0.
                    offsetElevation = Settings.SectionOffset;
                    elev = p2d.Y + offsetElevation;
                    sw = true;
                }
                else if (Settings.IsSectionUseUserElevation)
                {
                    elev = Settings.SectionElevation;
                    sw = true;
                }

                if (sw)
                {
                    AddTextStyle();
                    ObjectId worldArialStyleId = _c3dSrv.TextStyleID("Civil3dIL_simhebFont");
                    // Falls back to the current text style from the service when the label style
                    // is missing.
                    if (worldArialStyleId == ObjectId.Null)
                        worldArialStyleId = _c3dSrv.GetCurrentTestStyleID();

                    double x1 = 0;
                    double y1 = 0;

                    sectionView.FindXYAtOffsetAndElevation(p2d.X, elev, ref x1, ref y1);
                    Point2d insPoint2d = new Point2d(x1, y1);
                    // Check if the block is inside the section view's bounding box
                    var sectionViewExtents = sectionView.GeometricExtents;
                    // Uses the same flag as the profile path, so a Yes given for either view type
                    // silences the warning for both.
                    if (!_isOutsideWarningAccepted)
                    {
                        if (!IsPointInsideProfileView(x1, y1, 
                            sectionViewExtents.MaxPoint.X, sectionViewExtents.MaxPoint.Y, 
                            sectionViewExtents.MinPoint.X, sectionViewExtents.MinPoint.Y))
                        {
                            var result = _dlgSrv.ShowWrn("Warning", 
                                    "Some of blocks are outside of section view." +
                                    "\n\t\tContinue (Yes) or Terminate?",MessageBoxButtons.YesNo);
                            if (result == DialogResult.No)
                            {
                                workDone = true;
                                return;
                            }
                            _isOutsideWarningAccepted = true;
                        }
                    }
                    Point3d o3dBl = new Point3d(insPoint2d.X, insPoint2d.Y, 0);
                    // The drawing scale here comes from the service; it drives the block scale and
                    // the text height as in the profile path.
                    double drawingScale = _c3dSrv.GetDrawingScale();
                    var br = new BlockReference(o3dBl, blockId)
                    {
                        Rotation = 0,
                        ScaleFactors = new Scale3d(drawingScale, drawingScale, drawingScale)
                    };
                    br.Layer = layerName;
                    br.XData = outData;
                    BlockReference? blockReference = br;
                    modelSpace.AppendEntity(blockReference);
                    transaction.AddNewlyCreatedDBObject(blockReference, true);
                    DBText dbText = new DBText
                    {
                        TextStyleId = worldArialStyleId,
                        TextString = layerName,
                        Position = o3dBl,
                        HorizontalMode = TextHorizontalMode.TextLeft,
                        VerticalMode = TextVerticalMode.TextVerticalMid,
                        Height = drawingScale * 1.5,
                        AlignmentPoint = new Point3d(insPoint2d.X - drawingScale * 1.5, insPoint2d.Y, 0)
                    };
                    dbText.Layer = layerName;
                    dbText.Rotation = Math.PI / 2;
                    dbText.XData = outData;
                    var txt = dbText;
                    modelSpace.AppendEntity(txt);
                    transaction.AddNewlyCreatedDBObject(txt, true);
                }
            }
        }
    }

    /// <summary>
    /// Get point 2d collection
    /// </summary>
    private Point2dCollection GetPoint2dCollectionSectionView(Transaction transaction, BlockTableRecord database, Point3dCollection point3dCollectionIntersection, SampleLine sampleLine, Alignment alignment, SectionView sectionView, string snpName)
    {
        Point2dCollection point2dCollection = new Point2dCollection();
        try
        {
            double offset = 0;
            double azimuth = 0;
            Point3dCollection point3dCollectionSampleLine = new Point3dCollection();
            Point3d p3dInterceptLast = Point3d.Origin;
            Point3d p3dInterceptSaved = Point3d.Origin;
            SampleLineVertexSideType slvstSaved = SampleLineVertexSideType.Left;
            int nCnt = 0;
            // The loop below turns distances along the sample line into offsets from the centre by
            // subtracting every segment that starts at a Left vertex. Example: vertices Left 10 m
            // from Center, then Center, then Right give -10. A crossing 4 m along the line then
            // has offset -6, and one 15 m along has offset 5.
            double dAccumulatedStnOffset = 0;

            bool containsSearchProfileFGL = false;
            foreach (SampleLineVertex? slv in sampleLine.Vertices)
            {
                point3dCollectionSampleLine.Add(slv.Location);

                if (slv.Side == SampleLineVertexSideType.Center)
                    containsSearchProfileFGL = true;

                p3dInterceptLast = slv.Location;

                if (nCnt > 0)
                {
                    double dDist = distanceBetween2DPoints(p3dInterceptSaved, p3dInterceptLast);

                    if (slvstSaved == SampleLineVertexSideType.Left)
                    {
                        dAccumulatedStnOffset -= dDist;
                    }
                }

                p3dInterceptSaved = p3dInterceptLast;
                slvstSaved = slv.Side;
                nCnt++;
            }

            // When no vertex lies on the centre, the plan distance from the last vertex to the
            // alignment point at this station and offset 0 is also subtracted.
            if (!containsSearchProfileFGL)
            {
                double dX = 0;
                double dY = 0;
                alignment.PointLocation(sampleLine.Station, 0, ref dX, ref dY);

                double d = distanceBetween2DPoints(sampleLine.Vertices[sampleLine.Vertices.Count - 1].Location, new Point3d(dX, dY, 0));
                dAccumulatedStnOffset -= d;
            }

            Polyline2d pol = new Polyline2d(
            Poly2dType.SimplePoly,
            point3dCollectionSampleLine,
            0,
            false,
            0,
            0,
            null);

            // -999 acts as a not-found marker before GetDistAtPoint supplies the distance from the
            // polyline start to the closest point.
            double ordinate = -999;
            // Enchanced Point 3d Collection
            foreach (Point3d p3d in point3dCollectionIntersection)
            {
                try
                {
                    // Each crossing is snapped to the polyline without extension, so the distance
                    // is measured along the sample line itself.
                    Point3d p3dOnCurve = pol.GetClosestPointTo(p3d, false);
                    ordinate = -999;

                    ordinate = pol.GetDistAtPoint(p3dOnCurve);
                    if (ordinate != -999)
                    {
                        offset = ordinate + dAccumulatedStnOffset;
                        azimuth = p3d.Z;

                        // For every section on the sample line, the elevation is read from the
                        // surface whose name matches snpName ignoring case, at the snapped plan
                        // point. It replaces the crossing's own Z and stays 0 when no surface
                        // matches or the lookup fails.
                        foreach (ObjectId id in sampleLine.GetSectionIds())
                        {
                            Section s = transaction.GetObject(id, OpenMode.ForWrite) as Section;
                            if (s != null)
                            {
                                try
                                {
                                    double ordinateAlt = 0;
                                    foreach (var item in _c3dSrv.GetSurfaces())
                                    {
                                        if (item.Name.ToLower() == snpName.ToLower())
                                        {
                                            try
                                            {
                                                ordinateAlt = item.FindElevationAtXY(p3dOnCurve.X, p3dOnCurve.Y);
                                                break;
                                            }
                                            catch (Exception alt)
                                            {
                                                _logSrv.Err($"\nError getting elevation: {alt.Message}");
                                            }
                                        }
                                    }
                                    azimuth = ordinateAlt;
                                }
                                catch (Exception ex)
                                {
                                    _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
                                }

                                // A point is added once per section whose name or source name
                                // contains snpName, case-sensitively, so one crossing can yield
                                // several identical points or none.
                                if (s.Name.Contains(snpName) || s.SourceName.Contains(snpName))
                                {
                                    point2dCollection.Add(new Point2d(offset, azimuth));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
                }
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
        }

        // Errors are logged per crossing or for the whole method, and whatever was collected so
        // far is still returned.
        return point2dCollection;
    }

    /// <summary>
    /// Plan distance that ignores Z: (0,0,5) and (3,4,100) are 5 apart.
    /// </summary>
    public double distanceBetween2DPoints(Point3d p1, Point3d p2)
    {
        return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Method to get point 2d collection
    /// </summary>
    private Point2dCollection GetProfileView2dCollection(Transaction transaction, BlockTableRecord database, Point3dCollection point3dCollection, ProfileView profileView, Alignment alignment, string strProfileName = "none")
    {
        // Returns one point per crossing that the alignment can locate, with X the station and Y
        // the elevation. The elevation is the crossing's Z, unless a profile of the alignment
        // matches strProfileName ignoring case; that profile's elevation at the station then
        // replaces it.
        Point2dCollection point2dCollection = new Point2dCollection();
        try
        {
            Point3dCollection point3dCollection1 = new Point3dCollection();
            Point3d insertPoint = Point3d.Origin;
            Point3d point3d = Point3d.Origin;
            double station = 0;
            double azimuthElevation = 0;
            double ordinate = -999;
            // Enchanced Point 3d Collection
            foreach (Point3d point3d3d in point3dCollection)
            // From Point3dCollection to Point2dCollection
            {
                try
                {
                    ordinate = -999;
                    // Civil 3D fills the third argument with the station and the fourth with the
                    // offset, so ordinate ends up holding the station; an exception here is
                    // logged, shown as a warning, and that crossing is skipped.
                    alignment.StationOffset(point3d3d.X, point3d3d.Y, ref ordinate, ref station);

                    if (ordinate != -999)
                    {
                        azimuthElevation = point3d3d.Z;

                        foreach (ObjectId id in alignment.GetProfileIds())
                        {
                            try
                            {
                                Profile p = id.GetObject(OpenMode.ForRead) as Profile;
                                if (p != null)
                                {
                                    if (string.Compare(p.Name, strProfileName, true) != 0)
                                        continue;
                                    try
                                    {
                                        // A failure here keeps the crossing's Z and shows a
                                        // warning for each failing crossing.
                                        azimuthElevation = p.ElevationAt(ordinate);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
                                        _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
                                _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
                            }
                        }
                        // Every located crossing adds exactly one point, whether or not a profile
                        // matched.
                        point2dCollection.Add(new Point2d(ordinate, azimuthElevation));
                    }
                }
                catch (Exception ex)
                {
                    _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
                    _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
                }
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }

        return point2dCollection;
    }

    /// <summary>
    /// Add ObjectId for Tag
    /// </summary>
    private ObjectId FindBlockByName(string blockName)
    {
        // Looks the name up in a read-only transaction of its own, which is aborted because
        // nothing changes. The block table indexer throws for an unknown name, and the catch logs,
        // warns and returns ObjectId.Null.
        ObjectId returnValue = ObjectId.Null;
        try
        {
            using (Transaction transaction = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                var bt = transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;

                returnValue = bt[blockName];
                transaction.Abort();
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }

        return returnValue;
    }

    /// <summary>
    /// Get Interception Point3dCollection
    /// </summary>
    private Point3dCollection GetIntersectionPoint3dCollection(Transaction transaction, BlockTableRecord database, Alignment alignment, string layerName)
    {
        // Gathers the layer's entities: Civil reference points from the whole drawing plus
        // entities from attached external references. Each one is intersected with the alignment
        // projected onto the XY plane, and each crossing's elevation is then recovered with a
        // temporary vertical line.
        Point3dCollection point3dCollection = new Point3dCollection();
        try
        {
            // Define Plane
            Plane plane = new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));

            // The "Select All" message makes CreateSelectionSet select across the drawing without
            // prompting, filtered by object type and layer.
            ObjectId[]? pointsIds = CreateSelectionSet("Select All", "AECC_REFERENCE_POINT", layerName);
            Point3dCollection pointA3dCollection = null;
            List<Entity> entities = GetAllPointsLayerCollection(transaction, database, alignment, layerName);
            if (pointsIds != null)
            {
                foreach (ObjectId id in pointsIds)
                {
                    // Get Entity
                    Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                    entities.Add(entity);
                }
            }

            foreach (Entity entity in entities)
            {
                // A fresh collection per entity keeps each entity's plan crossings apart, so the
                // vertical test below runs only against that entity.
                pointA3dCollection = new Point3dCollection();
                entity.IntersectWith(
                    alignment,
                    Intersect.OnBothOperands,
                    plane,
                    pointA3dCollection,
                    IntPtr.Zero,
                    IntPtr.Zero);
                if (pointA3dCollection.Count > 0)
                {
                    foreach (Point3d point in pointA3dCollection)
                    {
                        // Crossings exactly at the origin are dropped.
                        if (point != Point3d.Origin)
                        {
                            // Intersect a vertical line through the point with the entity to get its elevation
                            Point3dCollection verticalIntersections = new Point3dCollection();
                            // A 3D polyline from Z -999999 to 999999 through the plan crossing is
                            // appended first, because AppendVertex needs the polyline in the
                            // database. It is intersected with the entity, both extended, and then
                            // erased, and each hit carries the entity's own Z at that plan point.
                            using (Polyline3d verticalLine = new Polyline3d())
                            {
                                database.AppendEntity(verticalLine);
                                transaction.AddNewlyCreatedDBObject(verticalLine, true);
                                Point3dCollection verticalPoints = new Point3dCollection();
                                verticalPoints.Add(new Point3d(point.X, point.Y, -999999));
                                verticalPoints.Add(new Point3d(point.X, point.Y, 999999));
                                foreach (Point3d verticalPoint in verticalPoints)
                                {
                                    using (PolylineVertex3d vertex = new PolylineVertex3d(verticalPoint))
                                    {
                                        verticalLine.AppendVertex(vertex);
                                        transaction.AddNewlyCreatedDBObject(vertex, true);
                                    }
                                }
                                verticalLine.IntersectWith(entity, Intersect.ExtendBoth, verticalIntersections, IntPtr.Zero, IntPtr.Zero);
                                if (verticalIntersections.Count > 0)
                                {
                                    foreach (Point3d intersection in verticalIntersections)
                                    {
                                        point3dCollection.Add(intersection);
                                    }
                                }
                                verticalLine.Erase(true);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }

        return point3dCollection;
    }

    /// <summary>
    /// All Points Layer Function
    /// </summary>
    private List<Entity> GetAllPointsLayerCollection(Transaction transaction, BlockTableRecord database, Entity alignment, string layerName)
    {
        // Collects entities on layerName from attached external references. Each block reference
        // in the drawing whose definition comes from an xref is followed to its database, and the
        // record the service returns for that database is scanned.
        List<Entity> entities = new List<Entity>();
        ObjectId[]? blkrefs = CreateSelectionSet("Select All", "INSERT", "*");
        if (blkrefs == null)
            return entities;

        Autodesk.AutoCAD.DatabaseServices.Database currentDB = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        foreach (ObjectId objId in blkrefs)
        {
            BlockReference blkref = transaction.GetObject(objId, OpenMode.ForRead) as BlockReference;
            if (blkref != null)
            {
                var blockTableRecord = transaction.GetObject(blkref.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                if (blockTableRecord.IsFromExternalReference == true)
                {
                    Database xrefDb = blockTableRecord.GetXrefDatabase(false);
                    if (xrefDb != null)
                    {
                        // The working database is switched to the xref while it is read and set
                        // back to the current drawing afterwards.
                        Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = xrefDb;

                        var xrefDBBlockTable = transaction.GetObject(xrefDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                        using (var spaceRecord = _c3dSrv.GetBlockTableRec(transaction, xrefDBBlockTable, OpenMode.ForRead))
                        {
                            // Define Plane
                            Plane plane = new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));

                            // Enchanced Object Id
                            foreach (ObjectId id in spaceRecord)
                            {
                                // Point3dCollection
                                Point3dCollection pointA3dCollection = new Point3dCollection();
                                // Get Entity
                                Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                                // Layer names are compared exactly, case included.
                                if (entity.Layer == layerName)
                                {
                                    entities.Add(entity);
                                }
                            }
                        }

                        Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = currentDB;
                    }
                }
            }
        }
        return entities;
    }

    /// <summary>
    /// Add the text style used for labels, if it does not exist yet
    /// </summary>
    public void AddTextStyle()
    {
        // Adds a text style named TEXT_STYLE_NAME using the simheb.ttf font, with size and width
        // factor 1, when it is missing. The transaction is committed and disposed only when this
        // call started it.
        try
        {
            Transaction transaction;
            bool ownsTransaction;
            transaction = _c3dSrv.GetTransaction_v2(out ownsTransaction);
            try
            {
                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
                string styleName = TEXT_STYLE_NAME;
                var tst = transaction.GetObject(db.TextStyleTableId, OpenMode.ForWrite, false) as TextStyleTable;
                if (!tst.Has(styleName))
                {
                    var tstr = new TextStyleTableRecord();
                    tstr.Name = styleName;
                    tstr.FileName = "simheb.ttf";
                    tstr.IsShapeFile = false;
                    tstr.TextSize = 1;
                    tstr.XScale = 1;
                    tst.Add(tstr);
                    transaction.AddNewlyCreatedDBObject(tstr, true);
                }
                if (ownsTransaction) transaction.Commit();
            }
            finally
            {
                if (ownsTransaction) transaction?.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }
    }

    /// <summary>
    /// Returns the id of the marker block named strBlockName, creating it when missing. The block
    /// is a 10-unit vertical stem from the origin with two diagonal arms out to (-3,13) and (3,13),
    /// drawn on strCrossesLayer in ByLayer colour and marked annotative. Failures are logged and
    /// warned about, and ObjectId.Null is returned.
    /// </summary>
    private ObjectId TurnOnCS(string strBlockName, string strCrossesLayer)
    {
        ObjectId returnValue = ObjectId.Null;
        try
        {
            Transaction transaction;
            bool blockExisted;
            transaction = _c3dSrv.StartTransaction(out bool own, false);
            try
            {
                var bt = transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!bt.Has(strBlockName))
                {
                    var btr = new BlockTableRecord();
                    btr.Name = strBlockName;
                    btr.Origin = new Point3d(0, 0, 0);
                    btr.Units = UnitsValue.Undefined;
                    btr.Annotative = AnnotativeStates.True;

                    // The block table is opened for write only for the add and returned to read
                    // afterwards.
                    bt.UpgradeOpen();
                    bt.Add(btr);
                    bt.DowngradeOpen();

                    // Makes sure a layer called "Annotative" exists with colour 7; the marker's
                    // lines themselves go on the processed layer.
                    CreateLayer("Annotative", 7);

                    var acLine = new Line(new Point3d(0, 0, 0), new Point3d(0, 10, 0));
                    var acLine1 = new Line(new Point3d(0, 10, 0), new Point3d(-3, 13, 0));
                    var acLine2 = new Line(new Point3d(0, 10, 0), new Point3d(3, 13, 0));

                    acLine.Layer = strCrossesLayer;
                    acLine1.Layer = strCrossesLayer;
                    acLine2.Layer = strCrossesLayer;

                    acLine.ColorIndex = 256; //Color: ByLayer
                    acLine1.ColorIndex = 256; //Color: ByLayer
                    acLine2.ColorIndex = 256; //Color: ByLayer

                    btr.AppendEntity(acLine);
                    btr.AppendEntity(acLine1);
                    btr.AppendEntity(acLine2);

                    transaction.AddNewlyCreatedDBObject(acLine, true);
                    transaction.AddNewlyCreatedDBObject(acLine1, true);
                    transaction.AddNewlyCreatedDBObject(acLine2, true);
                    transaction.AddNewlyCreatedDBObject(btr, true);

                    returnValue = btr.ObjectId;
                    // Here blockExisted chooses abort or commit: a new block must be committed,
                    // while a reused one only needs an abort because nothing changed.
                    blockExisted = false;
                }
                else
                {
                    returnValue = bt[strBlockName];
                    blockExisted = true;
                }

                // A transaction of the caller's, handed back here, is left for the caller to end.
                if (own && blockExisted) transaction.Abort();
                else if (own) transaction.Commit();
            }
            finally
            {
                if (own) transaction?.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }

        return returnValue;
    }

    /// <summary>
    /// Add new layer if it does not exist yet, with the given color and frozen state
    /// </summary>
    /// <param name="sName">The layer name</param>
    /// <param name="iColor">The layer color index</param>
    /// <param name="isFrozen">Whether the new layer is frozen</param>
    /// <returns>Returns the layer name, or an empty string on failure</returns>
    public string CreateLayer(string sName, int iColor = 7, bool isFrozen = false)
    {
        // Returns sName whether the layer is new or already there, and existing layers keep their
        // colour and frozen state. A new layer first gets colour index 1 and then, after it is
        // added, the requested colour and frozen flag. Failures return an empty string.
        try
        {
            Transaction transaction;
            bool ownsTransaction;
            // GetTransaction can hand back a transaction that this call does not own; only an
            // owned one is committed and disposed here.
            transaction = _c3dSrv.GetTransaction(out ownsTransaction, false);
            try
            {
                var lt = transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                var lname = sName;
                // If the layer is not already present, we add it
                if (!lt.Has(lname))
                {
                    // Create the layer table record
                    var ltr = new LayerTableRecord();
                    // Sets the layer color
                    ltr.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)1);
                    // Name the layer table record
                    ltr.Name = lname;
                    // Open the Layer table for write
                    // Appends the new layer to the layer table and the transaction
                    lt.UpgradeOpen();
                    lt.Add(ltr);
                    transaction.AddNewlyCreatedDBObject(ltr, true);
                    // Change layer settings
                    ltr.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)iColor);
                    ltr.IsFrozen = isFrozen;
                }

                if (ownsTransaction) transaction.Commit();
            }
            finally
            {
                if (ownsTransaction) transaction?.Dispose();
            }
            return sName;
        }
        catch (Exception e)
        {
            _logSrv.Err("Error Function CreateLayer  :" + e.Message);
            return "";
        }
    }

    /// <summary>
    /// Selects, across the whole drawing and without prompting, every entity carrying XData for the
    /// application xDataName. It erases each one whose XData holds an ASCII string equal to
    /// cEntType, or any ASCII string when cEntType is empty. When nothing is found, SelectAll
    /// returns a non-OK status and the method ends.
    /// </summary>
    public void ErasePreviousData(string xDataName, string cEntType = "")
    {
        //erases entities with specified xdata
        SelectionFilter filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, xDataName) });

        PromptSelectionResult selection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);

        if (selection.Status != PromptStatus.OK)
            return;

        ObjectId[] objectIds = selection.Value.GetObjectIds();

        try
        {
            Transaction transaction;
            bool ownsTransaction;
            transaction = _c3dSrv.GetTransaction(out ownsTransaction, false);
            try
            {
                foreach (ObjectId id in objectIds)
                {
                    // Opened for write with erased objects allowed, so an entity that was already
                    // erased can still be opened.
                    var ent = transaction.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    foreach (TypedValue tv in ent.XData.AsArray())
                    {
                        if (tv.TypeCode == (short)DxfCode.ExtendedDataAsciiString)
                        {
                            if (cEntType == "" || (string)tv.Value == cEntType)
                                ent.Erase(true);
                        }
                    }
                }
                if (ownsTransaction) transaction.Commit();
            }
            finally
            {
                if (ownsTransaction) transaction?.Dispose();
            }
        }
        catch (Exception)
        {
            _logSrv.Err("Error Deleting object");
        }
    }

    /// <summary>
    ///     Registers an application name, so that XData (Extended data) can be attached with it
    /// </summary>
    /// <param name="cname">Registered application name</param>
    public void WriteRegApp(string cname)
    {
        try
        {
            Transaction transaction;
            bool ownsTransaction;
            // GetTransaction_v2 may return a transaction that is already under way; commit and
            // dispose happen only when it was started here.
            transaction = _c3dSrv.GetTransaction_v2(out ownsTransaction);
            try
            {
                //RegAppTable represents the Registered Application Name table
                //Opens drawing database table storing registered application names, which control
                //the names available for the applications to use for attaching extended object data
                var rat = transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                // If an application name has not been registered, do that
                if (!rat.Has(cname))
                {
                    rat.UpgradeOpen();
                    // Create a record for the reg app table record
                    var ratr = new RegAppTableRecord();
                    // Give it a name
                    ratr.Name = cname;
                    rat.Add(ratr);
                    rat.DowngradeOpen();
                    // Let the tranaction know about the change - will automatically be called when
                    // the transaction is committed
                    transaction.AddNewlyCreatedDBObject(ratr, true);
                }
                if (ownsTransaction) transaction.Commit();
            }
            finally
            {
                if (ownsTransaction) transaction?.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }
    }

    /// <summary>
    /// Create Selection Set by User: Get User selection or whole data base based on filter
    /// </summary>
    public ObjectId[]? CreateSelectionSet(string cMessage, string ObjName = "*", string ClayName = "*")
    {
        // Filters on DXF object type and layer name, where "*" matches any. A message equal to
        // "Select All", ignoring case, selects over the whole drawing without asking; any other
        // message becomes the prompt for an interactive pick. Returns null when the status is not
        // OK, for example on a cancel or when nothing matches, or when an exception occurs.
        try
        {
            var selectionFilter =
                  new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, ObjName), new TypedValue((int)DxfCode.LayerName, ClayName) });
            var selectionOptions = new PromptSelectionOptions();
            selectionOptions.MessageForAdding = cMessage;
            // These options apply to the interactive prompt only; the SelectAll branch takes just
            // the filter.
            selectionOptions.AllowDuplicates = true;

            Editor? editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult? selectionResult;

            if (String.Equals(cMessage, "Select All", StringComparison.OrdinalIgnoreCase))
            {
                selectionResult = editor.SelectAll(selectionFilter);
            }
            else
            {
                selectionResult = editor.GetSelection(selectionOptions, selectionFilter);
            }

            if (selectionResult.Status == PromptStatus.OK)
            {
                ObjectId[] objectIds = selectionResult.Value.GetObjectIds();
                return objectIds;
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err(ex.Message + "\tat: " + System.Reflection.MethodBase.GetCurrentMethod()?.ReflectedType.FullName);
            _dlgSrv.ShowWrn(GetDialogTitle(), ex.Message ?? "");
        }

        return null;
    }

    /// <summary>
    /// Get intersection points with the sample line, including objects of external references
    /// </summary>
    private Point3dCollection GetSectionIntersectionPoint3dCollection(Transaction transaction, BlockTableRecord database, Polyline2d polyline2d, string layerName)
    {
        // Starts with the crossings of the layer's reference points and adds the crossings of
        // entities on the layer in every attached xref's model space; xref crossings at the origin
        // are kept.
        Point3dCollection point3dCollection = GetPoint3dIntersectionCollection(transaction, database, polyline2d, layerName);
        ObjectId[]? blkrefs = CreateSelectionSet("Select All", "INSERT", "*");
        if (blkrefs == null)
            return point3dCollection;

        Autodesk.AutoCAD.DatabaseServices.Database currentDB = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        foreach (ObjectId objId in blkrefs)
        {
            BlockReference blkref = transaction.GetObject(objId, OpenMode.ForRead) as BlockReference;
            if (blkref != null)
            {
                var blockTableRecord = transaction.GetObject(blkref.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                if (blockTableRecord.IsFromExternalReference)
                {
                    Database xrefDb = blockTableRecord.GetXrefDatabase(false);
                    if (xrefDb != null)
                    {
                        Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = xrefDb;

                        var xrefDBBlockTable = transaction.GetObject(xrefDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                        // The xref's model space is reached through the standard ModelSpace key of
                        // its block table.
                        using (var spaceRecord = transaction.GetObject(xrefDBBlockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                        {
                            // Define Plane
                            Plane plane = new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));

                            foreach (ObjectId id in spaceRecord)
                            {
                                Point3dCollection pointA3dCollection = new Point3dCollection();
                                // Get Entity
                                Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                                if (entity != null && entity.Layer == layerName)
                                {
                                    entity.IntersectWith(
                                        polyline2d,
                                        Intersect.OnBothOperands,
                                        plane,
                                        pointA3dCollection,
                                        IntPtr.Zero,
                                        IntPtr.Zero);
                                    foreach (Point3d point in pointA3dCollection)
                                    {
                                        point3dCollection.Add(point);
                                    }
                                }
                            }
                        }

                        Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase = currentDB;
                    }
                }
            }
        }
        return point3dCollection;
    }

    /// <summary>
    /// Intersects each Civil reference point on the layer with the sample line polyline projected
    /// onto the XY plane, keeping crossings other than the origin. Any exception ends the scan
    /// silently and returns the points found so far.
    /// </summary>
    private Point3dCollection GetPoint3dIntersectionCollection(Transaction transaction, BlockTableRecord database, Polyline2d polyline2d, string strLayerName)
    {
        Point3dCollection point3dCollection = new Point3dCollection();
        try
        {
            // Define Plane
            Plane plane = new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));
            Point3dCollection pointA3dCollection = null;

            ObjectId[]? pointsIds = CreateSelectionSet("Select All", "AECC_REFERENCE_POINT", strLayerName);
            if (pointsIds != null)
            {
                foreach (ObjectId id in pointsIds)
                {
                    // Get Entity
                    Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        pointA3dCollection = new Point3dCollection();
                        entity.IntersectWith(
                            polyline2d,
                            Intersect.OnBothOperands,
                            plane,
                            pointA3dCollection,
                            IntPtr.Zero,
                            IntPtr.Zero);
                        if (pointA3dCollection.Count > 0)
                        {
                            foreach (Point3d point in pointA3dCollection)
                            {
                                if (point != Point3d.Origin)
                                {
                                    point3dCollection.Add(point);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (ArgumentException)
        {
        }
        catch (Exception)
        {
        }

        return point3dCollection;
    }

    /// <summary>
    /// Check if the block is inside the profile view's bounding box
    /// </summary>
    private bool IsPointInsideProfileView(double x, double y, double maxX, double maxY, double minX, double minY)
    {
        // Get the minimum and maximum values for the rectangle
        double xMin = Math.Min(maxX, minX);
        // The four bounds are normalised, so the corners can be passed in either order, and the
        // test is inclusive. Example: a point at 5,5 against corners (10,10) and (0,0) is inside,
        // while one at 10.1,5 is not.
        double xMax = Math.Max(maxX, minX);
        double yMin = Math.Min(maxY, minY);
        double yMax = Math.Max(maxY, minY);

        // Check if the point (x, y) is within the rectangle's bounds
        return x >= xMin && x <= xMax && y >= yMin && y <= yMax;
    }

    /// <summary>
    /// Define surface name for combobox
    /// </summary>
    private SurfaceM DefineSurfaceName(System.Collections.ObjectModel.ObservableCollection<SurfaceM> collection, SurfaceM defName)
    {
        // An empty collection gives null and no saved surface gives the first item. Otherwise the
        // result is the first item whose name matches ignoring case, or the first item when none
        // matches.
        try
        {
            if (collection.Count == 0)
                return null;

            if (defName == null)
            {
                return collection.First();
            }

            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].Name.ToLower() == defName.Name.ToLower())
                {
                    return collection[i];
                }
            }

            return collection.First();
        }
        catch (Exception ex)
        {
            _logSrv.Err("DefineSurfaceName: " + ex.Message);
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Define Bname for combobox
    /// </summary>
    private ProfileM DefineProfileName(System.Collections.ObjectModel.ObservableCollection<ProfileM> collection, ProfileM defName)
    {
        // Same rules as DefineSurfaceName, applied to profiles.
        try
        {
            if (collection.Count == 0)
                return null;

            if (defName == null)
            {
                return collection.First();
            }

            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].Name.ToLower() == defName.Name.ToLower())
                {
                    return collection[i];
                }
            }

            return collection.First();
        }
        catch (Exception ex)
        {
            _logSrv.Err("DefineProfileName: " + ex.Message);
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Define Bname for combobox
    /// </summary>
    private BlockM DefineBlockName(System.Collections.ObjectModel.ObservableCollection<BlockM> collection, BlockM defName)
    {
        try
        {
            // With no saved block the first block is taken; with a saved one, the name is matched
            // ignoring case. When nothing is chosen, including an empty collection, a BlockM named
            // with the NONE sentinel is returned, which the process methods recognise to build
            // their own marker block.
            if (defName == null && collection.Count > 0)
            {
                return collection.First();
            }

            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].Name.ToLower() == defName.Name.ToLower())
                {
                    return collection[i];
                }
            }
        }
        catch (Exception ex)
        {
            _logSrv.Err("DefineBlockName: " + ex.Message);
            throw new Exception(ex.Message);
        }

        return new BlockM("System.Windows.Controls.ComboBoxItem: NONE");
    }

    /// <summary>
    /// DefineLayerCollection
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<LayerM> DefineLayerCollection(System.Collections.ObjectModel.ObservableCollection<LayerM> realCollection, System.Collections.ObjectModel.ObservableCollection<LayerM> blisterCollection)
    {
        // Without saved data, the drawing's layers are copied into a new collection. With saved
        // data, the result follows the drawing's layer order and membership, and each layer is
        // replaced by the saved layer of the same name ignoring case, which restores its checked
        // state. Example: drawing layers A, B, C with saved b (checked) and D give A, b, C, and D
        // is dropped. Errors are logged and the partial list is returned.
        System.Collections.ObjectModel.ObservableCollection<LayerM> layerMS = new System.Collections.ObjectModel.ObservableCollection<LayerM>();
        try
        {
            if (blisterCollection == null)
            {
                if (realCollection.Count() == 0)
                    return layerMS;

                return new System.Collections.ObjectModel.ObservableCollection<LayerM>(realCollection);
            }

            for (int i = 0; i < realCollection.Count(); i++)
            {
                LayerM layerM = ReturnedObservableCollection(blisterCollection, realCollection[i]);
                if (layerM != null)
                {
                    layerMS.Add(layerM);
                }
                else
                {
                    layerMS.Add(realCollection[i]);
                }
            }

            return layerMS;
        }
        catch (Exception ex)
        {
            _logSrv.Err("DefineLayerCollection: " + ex.Message);
        }

        return layerMS;
    }

    /// <summary>
    /// ReturnedObservableCollection
    /// </summary>
    private LayerM ReturnedObservableCollection(System.Collections.ObjectModel.ObservableCollection<LayerM> collection, LayerM name)
    {
        try
        {
            // Linear, case-insensitive name search that returns the first match or null; errors
            // are logged and rethrown.
            for (int i = 0; i < collection.Count(); i++)
            {
                if (collection[i].Name.ToLower() == name.Name.ToLower())
                {
                    return collection[i];
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            _logSrv.Err("ReturnedObservableCollection: " + ex.Message);
            throw new Exception(ex.Message);
        }
    }
    #endregion
}
