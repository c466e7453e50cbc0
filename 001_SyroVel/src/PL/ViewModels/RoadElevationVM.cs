/*
 * Backs the road elevation dialog. On construction it loads saved settings from a file, or builds
 * defaults from _c3dSrv and saves them at once, so later openings take the file branch. Editing a
 * corridor's points can merge the last saved point settings into that corridor by code, then opens
 * a points dialog; on confirmation the edited points go into Settings and onto the corridor, and
 * are written to the points file. Settings is the shared state: the text style setter writes its
 * name into it, WriteSettings saves it and GetSelectedCorridors filters its corridors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SyroVel.C3DData.Commands;
using SyroVel.C3DData.InputCmdData;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;

namespace SyroVel.PL.ViewModels
{
  public class RoadElevationVM : BaseDialogVM, ICommandInfo
  {
    private const string SettingsFileName = "RoadElevationSettings.data";
    private const string SettingPointsFileName = "RoadElevationPointsData.points";
    /// <summary>
    /// Both paths are copied from RoadElevationCMD statics, so the command and this view model read
    /// and write the same files.
    /// </summary>
    public readonly string _cmdSettingFilePath;
    public readonly string _cmdSettingPointsFilePath;
    private string title;

    //window
    private Version version = new(2024, 1, 1);
    private double height = 470;
    private double width = 840;
    private double minHeight = 470;
    private double minWidth = 840;

    //corridor view
    private RoadElevationSettingsM _settings;
    private ObservableCollection<ErrorM> errorColl = new();
    private string layerPrefix = "_elev";
    private ObservableCollection<TextStyleM> textStylesColl = new();

    #region SETTINGS

    private TextStyleM _selectedTextStyle;

    #endregion

    /// <summary>
    /// Starts true and is cleared only after a saved points file has been merged in
    /// EditCorridorPoints.
    /// </summary>
    private bool _isFirstLoadingPoints = true;
    private bool _isHelpEnabled;

    public RoadElevationVM()
    {
      InitializeCommands();

      //settings
      _cmdSettingFilePath = RoadElevationCMD._cmdSettingFilePath;
      _cmdSettingPointsFilePath = RoadElevationCMD._cmdSettingPointsFilePath;
      // The two paths must be set before this call. It reads or writes _cmdSettingFilePath, and
      // its default branch stores _cmdSettingPointsFilePath in Settings.
      GetSettingsFromFile();
      IsHelpEnabled = false;
    }

    #region COMMANDS
    public RelayCommand<object> ExecuteCmd { get; set; }

    public RelayCommand<object> AboutCmd { get; set; }
    public RelayCommand<object> CancelCmd { get; set; }
    public RelayCommand<object> EditCorridorPointsCmd { get; set; }

    public override RelayCommand<object> HelpCmd { get; set; }

    public override RelayCommand<object> UrlOpenCmd { get; set; }

    private void InitializeCommands()
    {
      EditCorridorPointsCmd = new RelayCommand<object>(EditCorridorPoints, CanEditCorridorPoints);

      HelpCmd = new RelayCommand<object>(ShowHelpCmd, CanShowHelpCmd);
    }

    #region EDIT CORRIDOR POINTS    
    /// <summary>
    /// Expects a CorridorM as the command parameter. Editing a corridor also marks it selected, so
    /// GetSelectedCorridors then includes it.
    /// </summary>
    private void EditCorridorPoints(object a)
    {
      var item = a as CorridorM;
      if (!item.IsSelected)
        item.IsSelected = true;

      // Saved points are merged only when LoadLastPointSettings is on and the file exists.
      // Matching is by Code ignoring case, and only the first saved point with that code is
      // copied: a saved "ETW" updates a corridor point coded "etw". Points with no saved match
      // keep their values.
      if (Settings.LoadLastPointSettings && File.Exists(_cmdSettingPointsFilePath))
      {
        var loadedPoints = _ioSrv.Read<List<SubAssemblyPointM>>(_cmdSettingPointsFilePath);
        // Each point read from the file gets TextColor.SetColor, the same step GetSettingsFromFile
        // applies after reading settings.
        loadedPoints.ForEach(p => p.TextColor.SetColor());
        foreach (var p in item.SubAssemblyPointsColl)
        {
          var lp = loadedPoints.Where(x => string.Compare(x.Code, p.Code, true) == 0);
          if (lp.Count() > 0)
            p.CopyProperties(lp.First());
        }
        IsFirstLoadingPoints = false;
      }
      var vm = new RoadElevationPointsVM(
        Version.ToString(),
        item.Name,
        item.SubAssemblyPointsColl.ToList(),
        Settings,
        _cmdSettingPointsFilePath
      );

      // When last settings are not loaded, the dialog starts from its own defaults through
      // SetDefaultPoints.
      if (!Settings.LoadLastPointSettings)
      {
        vm.SetDefaultPoints();
      }

      // Nothing is saved if the dialog returns false. The corridor is found in Settings by name
      // ignoring case, and only the first match is updated. Both it and the passed item get new
      // collections built from vm.PointsColl.
      if (_plSrv.ShowRoadElevationPointsDialog(vm))
      {
        //Settings
        for (int i = 0; i < Settings.CorridorsColl.Count(); i++)
        {
          if (string.Equals(Settings.CorridorsColl[i].Name, item.Name, StringComparison.OrdinalIgnoreCase))
          {
            Settings.CorridorsColl[i].SubAssemblyPointsColl = new ObservableCollection<SubAssemblyPointM>(vm.PointsColl.ToList());
            item.SubAssemblyPointsColl = new ObservableCollection<SubAssemblyPointM>(vm.PointsColl.ToList());
            break;
          }
        }

        // The points file is written even when no settings corridor matched, so the next edit with
        // LoadLastPointSettings on merges these values.
        _ioSrv.Write(vm.PointsColl, _cmdSettingPointsFilePath);
      }
    }

    /// <summary>
    /// Builds a new list with one SubAssemblyPointM, constructed from each point of lst, in order.
    /// An empty input gives an empty list.
    /// </summary>
    private List<SubAssemblyPointM> ToListElevationSurfacePointM(ObservableCollection<SubAssemblyPointM> lst)
    {
      var result = new List<SubAssemblyPointM>();
      lst.ToList().ForEach(p =>
      {
        result.Add(new SubAssemblyPointM(p));
      });

      return result;
    }

    /// <summary>
    /// Always returns true, so the edit command is never disabled.
    /// </summary>
    public bool CanEditCorridorPoints(object o) => true;
    #endregion

    #region HELP

    private void ShowHelpCmd(object a)
    {
      // Any failure while loading or showing the help file is logged and shown as a warning; it
      // does not propagate.
      try
      {
        var vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("CD_ROAD_ELEVATION.rtf"))
        {
          Title = IL.Tools.Help + GetDialogTitle()
        };

        _plSrv.ShowHelpCmd(vm);
      }
      catch (Exception ex)
      {
        _logSrv.Err(ex.Message + IL.Tools.ErMsg);
        _dlgSrv.ShowWrn($"{GetDialogTitle()} - POMOĆ", ex.Message ?? "");
      }
    }

    private bool CanShowHelpCmd(object a)
    {
      return true;
    }
    #endregion

    #endregion

    #region PROPERTIES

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

    public RoadElevationSettingsM Settings
    {
      get => _settings;
      set
      {
        SetProperty(ref _settings, value);
        OnPropertyChanged(nameof(Settings));
      }
    }

    public ObservableCollection<ErrorM> ErrorsColl
    {
      get => errorColl;
      set
      {
        SetProperty(ref errorColl, value);
        OnPropertyChanged(nameof(ErrorsColl));
      }
    }

    public string LayerPrefix
    {
      get => layerPrefix;
      set
      {
        SetProperty(ref layerPrefix, value);
        OnPropertyChanged(nameof(LayerPrefix));
      }
    }

    public ObservableCollection<TextStyleM> TextStylesColl
    {
      get => textStylesColl;
      set
      {
        SetProperty(ref textStylesColl, value);
        OnPropertyChanged(nameof(TextStylesColl));
      }
    }

    public TextStyleM SelectedTextStyle
    {
      get
      {
        // If no style has been chosen yet, the getter falls back to the first entry of
        // TextStylesColl and keeps it. With an empty collection it returns null.
        if (_selectedTextStyle == null && TextStylesColl.Count > 0)
          _selectedTextStyle = TextStylesColl.First();
        return _selectedTextStyle;
      }
      set
      {
        SetProperty(ref _selectedTextStyle, value);

        // A style with an empty or null name leaves Settings.TextStyleName unchanged.
        if (!string.IsNullOrEmpty(SelectedTextStyle.Name))
        {
          Settings.TextStyleName = SelectedTextStyle.Name;
        }

        OnPropertyChanged(nameof(SelectedTextStyle));
      }
    }

    public bool IsFirstLoadingPoints
    {
      get => _isFirstLoadingPoints;
      set
      {
        SetProperty(ref _isFirstLoadingPoints, value);
        OnPropertyChanged(nameof(IsFirstLoadingPoints));
      }
    }

    public bool IsHelpEnabled
    {
      get => _isHelpEnabled;
      set
      {
        SetProperty(ref _isHelpEnabled, value);
        OnPropertyChanged(nameof(IsHelpEnabled));
      }
    }

    #endregion

    #region METHODS

    public override string GetDialogTitle()
    {
      // With Title "Elevation" and the default Version 2024.1.1 this gives "Elevation v2024.1.1".
      return $"{Title} v{Version}";
    }

    private void GetSettingsFromFile()
    {
      var path = _cmdSettingFilePath;
      var file = new FileInfo(path);
      if (file.Exists)
      {
        Settings = _ioSrv.Read<RoadElevationSettingsM>(path);
        // Runs TextColor.SetColor on the top-level points and on every corridor's points, since
        // both were just read from the file.
        foreach (var p in Settings.SubAssemblyPointsColl.Concat(Settings.CorridorsColl.SelectMany(c => c.SubAssemblyPointsColl))) p.TextColor.SetColor();

        // The style is built from the saved height and name, not picked from TextStylesColl. Its
        // Name is still empty when it is assigned, so the setter leaves Settings.TextStyleName
        // alone; the saved name is copied in afterwards.
        SelectedTextStyle = new TextStyleM();
        // A stored height of 0 is treated as unset and replaced with 1.8, which is also written
        // back into Settings.
        if (Settings.LastTextHeight == 0) Settings.LastTextHeight = 1.8;
        SelectedTextStyle.TextSize = Settings.LastTextHeight;
        SelectedTextStyle.Name = Settings.TextStyleName;
      }
      else
      {
        var path1 = AppPath.AppDataC3DILDir;

        var defaults = _c3dSrv.GetRoadElevationDefaults();

        // Defaults: the first text style when there is one, otherwise null; "0.000" precision;
        // loading of last point settings and approximating values both on.
        Settings = new()
        {
          InputCmdDataModel = defaults,
          SelectedTextStyle = defaults.TextStyleColl.Count() > 0 ? defaults.TextStyleColl[0] : null,
          SelectedPointPrecision = "0.000",
          LoadLastPointSettings = true,
          ShowApproximatingValues = true,
          LastPointsFilePath = _cmdSettingPointsFilePath,
          LastPointsFolder = path1
        };

        // The dialog and the BL read the view model's style, so it takes the default one too.
        if (Settings.SelectedTextStyle != null) SelectedTextStyle = Settings.SelectedTextStyle;
        Settings.PointPrecisionColl = new ObservableCollection<string>();
        Settings.PointPrecisionColl = Settings.SetPointsPOrecision();
        // Saving the new defaults makes the next construction read them from the file.
        _ioSrv.Write(Settings, path);
      }

    }

    /// <summary>
    /// Saves the current Settings to the same file the constructor reads. This includes the text
    /// style name and any corridor points stored by EditCorridorPoints.
    /// </summary>
    public void WriteSettings()
    {
      _ioSrv.Write(Settings, _cmdSettingFilePath);
    }

    /// <summary>
    /// Returns list of selected corridors.
    /// </summary>
    /// <returns>list of selected corridors or empty list if there are no selected corridors </returns>
    public List<CorridorM> GetSelectedCorridors()
    {
      var selectedCor = Settings.CorridorsColl.Where(x => x.IsSelected);

      // With no selected corridors the user is told and an empty list is returned, so callers can
      // test Count rather than null.
      if (selectedCor.Count() == 0)
      {
        _logSrv.Inf(IL.Tools.NothingSelected);
        _dlgSrv.ShowMsg(Title, IL.Tools.NothingSelected);
        return new List<CorridorM>();
      }

      return selectedCor.ToList();
    }

    #endregion

  }
}
