/*
 * Models for the road elevation command: the saved settings with the corridors, the point codes
 * and the text format, the text styles and sample line groups offered, one record per elevation
 * text drawn, and a points file record. SubAssemblyPointM is the editable, bindable form of a
 * point code, while PointM stores plain values with the colour split into integers. Every backed
 * property passes its value to SetProperty and then calls OnPropertyChanged with its own name.
 * RoadElevationPlotPointM and PointM use plain auto-properties with no change notices.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.C3DData.InputCmdData;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RoadElevation;

/// <summary>
/// The texts' settings of the road elevation command, kept in RoadElevationSettings.data.
/// </summary>
public class RoadElevationSettingsM : BaseM
{
    private ObservableCollection<CorridorM> _corridorsColl = new();
    private ObservableCollection<SubAssemblyPointM> _subAssemblyPointsColl = new();
    private string _textStyleName = "";
    private double _lastTextHeight;
    /// <summary>
    /// Null until assigned; nothing here creates it.
    /// </summary>
    private RoadElevationDefaultsM? _inputCmdDataModel;
    private TextStyleM? _selectedTextStyle;
    /// <summary>
    /// A .NET custom number format, one of the four SetPointsPOrecision offers; "0.000" writes
    /// 12.3456 as 12.346, and "0" writes it as 12.
    /// </summary>
    private string _selectedPointPrecision = "0.000";
    private bool _loadLastPointSettings;
    private bool _showApproximatingValues;
    private string _lastPointsFilePath = "";
    private string _lastPointsFolder = "";
    /// <summary>
    /// Starts empty; SetPointsPOrecision returns a new list and does not fill this one, so its
    /// result has to be assigned here for the formats to appear.
    /// </summary>
    private ObservableCollection<string> _pointPrecisionColl = new();
    private bool _isCreateSections;

    public ObservableCollection<CorridorM> CorridorsColl { get => _corridorsColl; set { SetProperty(ref _corridorsColl, value); OnPropertyChanged(nameof(CorridorsColl)); } }
    public ObservableCollection<SubAssemblyPointM> SubAssemblyPointsColl { get => _subAssemblyPointsColl; set { SetProperty(ref _subAssemblyPointsColl, value); OnPropertyChanged(nameof(SubAssemblyPointsColl)); } }
    public string TextStyleName { get => _textStyleName; set { SetProperty(ref _textStyleName, value); OnPropertyChanged(nameof(TextStyleName)); } }
    public double LastTextHeight { get => _lastTextHeight; set { SetProperty(ref _lastTextHeight, value); OnPropertyChanged(nameof(LastTextHeight)); } }
    public RoadElevationDefaultsM? InputCmdDataModel { get => _inputCmdDataModel; set { SetProperty(ref _inputCmdDataModel, value); OnPropertyChanged(nameof(InputCmdDataModel)); } }
    public TextStyleM? SelectedTextStyle { get => _selectedTextStyle; set { SetProperty(ref _selectedTextStyle, value); OnPropertyChanged(nameof(SelectedTextStyle)); } }
    public string SelectedPointPrecision { get => _selectedPointPrecision; set { SetProperty(ref _selectedPointPrecision, value); OnPropertyChanged(nameof(SelectedPointPrecision)); } }
    public bool LoadLastPointSettings { get => _loadLastPointSettings; set { SetProperty(ref _loadLastPointSettings, value); OnPropertyChanged(nameof(LoadLastPointSettings)); } }
    public bool ShowApproximatingValues { get => _showApproximatingValues; set { SetProperty(ref _showApproximatingValues, value); OnPropertyChanged(nameof(ShowApproximatingValues)); } }
    public string LastPointsFilePath { get => _lastPointsFilePath; set { SetProperty(ref _lastPointsFilePath, value); OnPropertyChanged(nameof(LastPointsFilePath)); } }
    public string LastPointsFolder { get => _lastPointsFolder; set { SetProperty(ref _lastPointsFolder, value); OnPropertyChanged(nameof(LastPointsFolder)); } }
    public ObservableCollection<string> PointPrecisionColl { get => _pointPrecisionColl; set { SetProperty(ref _pointPrecisionColl, value); OnPropertyChanged(nameof(PointPrecisionColl)); } }
    public bool IsCreateSections { get => _isCreateSections; set { SetProperty(ref _isCreateSections, value); OnPropertyChanged(nameof(IsCreateSections)); } }

    /// <summary>
    /// The elevation formats offered, from whole metres to millimetres.
    /// </summary>
    public ObservableCollection<string> SetPointsPOrecision() => new() { "0", "0.0", "0.00", "0.000" };
}

/// <summary>
/// A text style of the drawing and the height the texts get.
/// </summary>
public class TextStyleM : BaseM, IFilterItem
{
    private string _name = "";
    private double _textSize;
    /// <summary>
    /// An AutoCAD ObjectId, which holds only for the drawing opened in the current session and is
    /// not a lasting handle.
    /// </summary>
    private ObjectId _autocadId;

    public string Name { get => _name; set { SetProperty(ref _name, value); OnPropertyChanged(nameof(Name)); } }
    public double TextSize { get => _textSize; set { SetProperty(ref _textSize, value); OnPropertyChanged(nameof(TextSize)); } }
    public ObjectId AutocadId { get => _autocadId; set { SetProperty(ref _autocadId, value); OnPropertyChanged(nameof(AutocadId)); } }
}

/// <summary>
/// A point code of the corridor's subassemblies: whether it gets a text, the text's offset and colour.
/// </summary>
public class SubAssemblyPointM : BaseM
{
    private string _code = "";
    private bool _isSelected;
    private double _textOffset;
    /// <summary>
    /// Each new point gets its own ColorM instance, so new points do not share one.
    /// </summary>
    private ColorM _textColor = new();
    private bool _isOverrideColor;
    /// <summary>
    /// Color and TextColor are separate values; nothing here keeps them in step.
    /// </summary>
    private System.Windows.Media.Color _color;

    public string Code { get => _code; set { SetProperty(ref _code, value); OnPropertyChanged(nameof(Code)); } }
    public bool IsSelected { get => _isSelected; set { SetProperty(ref _isSelected, value); OnPropertyChanged(nameof(IsSelected)); } }
    public double TextOffset { get => _textOffset; set { SetProperty(ref _textOffset, value); OnPropertyChanged(nameof(TextOffset)); } }
    public ColorM TextColor { get => _textColor; set { SetProperty(ref _textColor, value); OnPropertyChanged(nameof(TextColor)); } }
    public bool IsOverrideColor { get => _isOverrideColor; set { SetProperty(ref _isOverrideColor, value); OnPropertyChanged(nameof(IsOverrideColor)); } }
    public System.Windows.Media.Color Color { get => _color; set { SetProperty(ref _color, value); OnPropertyChanged(nameof(Color)); } }

    public SubAssemblyPointM() { }

    /// <summary>
    /// Goes through CopyProperties, so each setter runs and raises its change notice on the new
    /// point.
    /// </summary>
    public SubAssemblyPointM(SubAssemblyPointM other) { CopyProperties(other); }

    /// <summary>
    /// Takes every value of the other point.
    /// </summary>
    public void CopyProperties(SubAssemblyPointM other)
    {
        // Every value is copied through its setter, in this order, so a bound view gets one change
        // notice per property.
        Code = other.Code;
        IsSelected = other.IsSelected;
        TextOffset = other.TextOffset;
        TextColor = other.TextColor;
        IsOverrideColor = other.IsOverrideColor;
        // Color is a WPF struct, so this point gets its own copy of the value.
        Color = other.Color;
    }
}

/// <summary>
/// One elevation text to draw: where, which code, its offset, colour and angle.
/// </summary>
public class RoadElevationPlotPointM
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public double Offset { get; set; }
    public string Code { get; set; } = "";
    public double CodeOffset { get; set; }
    public bool IsOverrideColor { get; set; }
    /// <summary>
    /// An AutoCAD colour, not the WPF Color that SubAssemblyPointM keeps; it may be null.
    /// </summary>
    public Color? AcadColor { get; set; }
    public double Angle { get; set; }
}

/// <summary>
/// A sample line group of an alignment.
/// </summary>
public class SampleLineGroupM : BaseM, IFilterItem
{
    private ObjectId _autocadId;
    private string _name = "";

    public ObjectId AutocadId { get => _autocadId; set { SetProperty(ref _autocadId, value); OnPropertyChanged(nameof(AutocadId)); } }
    public string Name { get => _name; set { SetProperty(ref _name, value); OnPropertyChanged(nameof(Name)); } }
}

/// <summary>
/// A subassembly point as stored in a points file: the colour as its A, R, G and B channels.
/// </summary>
public class PointM : BaseM
{
    public bool IsSelected { get; set; }
    public string Code { get; set; } = "";
    public double Offset { get; set; }
    public bool OverrideColor { get; set; }
    /// <summary>
    /// The channels are plain ints, so nothing here limits them to the 0 to 255 range of a colour
    /// channel.
    /// </summary>
    public int A { get; set; }
    public int R { get; set; }
    public int G { get; set; }
    public int B { get; set; }
}

/// <summary>
/// An editable row of the points dialog.
/// </summary>
public class PointsEditM : BaseM
{
}
