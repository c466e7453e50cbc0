/*
 * Holds the user's choices and the results for rotating points by alignment. These include the
 * chosen point group and alignment, the report lines and unused points, each with its current
 * selection, and also a precision text, format and unused flags, and a report file path.
 * GetDefaults fills the first selections from a RotatePointsByAlignmentCollectionsM. The two
 * chosen objects are excluded from JSON serialization, so they have to be set again after the rest
 * is restored.
 */
using SyroVel.Core.MVVM;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.RotatePointsByAlignment;

public class RotatePointsByAlignmentSettingsM : BaseM
{
    #region private members
    private PointGroupM _selectedPointGroup;
    private RotateAlignment _selectedAlignment;
    private ObservableCollection<string> _pointsByAlignmentReport;
    private string _selectedPointByAlignmentReport;
    private ObservableCollection<string> _unusedPoints;
    private string _selectedUnusedPoint;
    /// <summary>
    /// Kept as text, and nothing here parses or checks it.
    /// </summary>
    private string _precision;
    private bool _isRegFormat;
    private bool _isUnused;
    private string _reportFilePath;
    #endregion
    #region public members
    /// <summary>
    /// Json.NET skips this property, so a deserialized instance leaves it null until a group is
    /// chosen again, for example through GetDefaults.
    /// </summary>
    [JsonIgnore]
    public PointGroupM SelectedPointGroup
    {
        get => _selectedPointGroup;
        set
        {
            SetProperty(ref _selectedPointGroup, value);
            OnPropertyChanged(nameof(SelectedPointGroup));
        }
    }
    /// <summary>
    /// Excluded from JSON like the point group, so it also stays null after deserialization until
    /// it is set again.
    /// </summary>
    [JsonIgnore]
    public RotateAlignment SelectedAlignment
    {
        get => _selectedAlignment;
        set
        {
            SetProperty(ref _selectedAlignment, value);
            OnPropertyChanged(nameof(SelectedAlignment));
        }
    }
    /// <summary>
    /// Report lines listed for display. SelectedPointByAlignmentReport holds the line currently
    /// chosen in that list.
    /// </summary>
    public ObservableCollection<string> PointsByAlignmentReport
    {
        get => _pointsByAlignmentReport;
        set
        {
            SetProperty(ref _pointsByAlignmentReport, value);
            OnPropertyChanged(nameof(PointsByAlignmentReport));
        }
    }
    public string SelectedPointByAlignmentReport
    {
        get => _selectedPointByAlignmentReport;
        set
        {
            SetProperty(ref _selectedPointByAlignmentReport, value);
            OnPropertyChanged(nameof(SelectedPointByAlignmentReport));
        }
    }
    /// <summary>
    /// Unused points listed as text. SelectedUnusedPoint holds the one currently chosen.
    /// </summary>
    public ObservableCollection<string> UnusedPoints
    {
        get => _unusedPoints;
        set
        {
            SetProperty(ref _unusedPoints, value);
            OnPropertyChanged(nameof(UnusedPoints));
        }
    }
    public string SelectedUnusedPoint
    {
        get => _selectedUnusedPoint;
        set
        {
            SetProperty(ref _selectedUnusedPoint, value);
            OnPropertyChanged(nameof(SelectedUnusedPoint));
        }
    }
    public string Precision
    {
        get => _precision;
        set
        {
            SetProperty(ref _precision, value);
            OnPropertyChanged(nameof(Precision));
        }
    }
    public bool IsRegFormat
    {
        get => _isRegFormat;
        set
        {
            SetProperty(ref _isRegFormat, value);
            OnPropertyChanged(nameof(IsRegFormat));
        }
    }
    public bool IsUnused
    {
        get => _isUnused;
        set
        {
            SetProperty(ref _isUnused, value);
            OnPropertyChanged(nameof(IsUnused));
        }
    }
    public string ReportFilePath
    {
        get => _reportFilePath;
        set
        {
            SetProperty(ref _reportFilePath, value);
            OnPropertyChanged(nameof(ReportFilePath));
        }
    }
    #endregion
    /// <summary>
    /// Picks the first alignment and the first point group, or null when a collection is empty. It
    /// sets IsUnused to true and gives a fixed report path. Precision, the report lists and their
    /// selections stay null, and IsRegFormat stays false. All values go through the property
    /// setters, so notifications are raised. If either collection is null, FirstOrDefault throws an
    /// ArgumentNullException.
    /// </summary>
    public static RotatePointsByAlignmentSettingsM GetDefaults(RotatePointsByAlignmentCollectionsM collections)
    {
        return new RotatePointsByAlignmentSettingsM
        {
            SelectedAlignment = collections.AlignmentColl.FirstOrDefault(),
            SelectedPointGroup = collections.PointGroupColl.FirstOrDefault(),
            IsUnused = true,
            ReportFilePath = "C:\\PointsByAlignment.txt"
        };
    }
}
