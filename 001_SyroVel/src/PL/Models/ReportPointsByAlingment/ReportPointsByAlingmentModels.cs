/*
 * Holds what the points-by-alignment report needs: the settings with the names offered and the
 * rows produced, and a key type for ordering points. The rows reuse PointsVSSurfaceCompareM.
 * SortByLSOffsM orders points by text, not by number, so the ordering is right only when keys are
 * built with the same width and padding.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.PointsVSSurfaceCompare;
using System;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.ReportPointsByAlingment;

/// <summary>
/// The report's settings: alignment, point group, the file, its format and the number of decimals.
/// </summary>
public class ReportPointsByAlingmentSettingsM : BaseM
{
    /// <summary>
    /// Kept as text, "3" both here and in GetDefaults; nothing here checks that it is a whole
    /// number.
    /// </summary>
    private string _precision = "3";
    private bool _isRegFormat;
    /// <summary>
    /// The field initializer sets this path on each new instance, so GetDefaults does not need to
    /// set it.
    /// </summary>
    private string _reportFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PointsByAlignment.csv");
    private string? _selectedAlignment;
    private string? _selectedPointGroup;
    private bool _isUnused;
    /// <summary>
    /// The result lists start empty; replacing one through its setter raises a change notice, while
    /// adding items relies on ObservableCollection's own notices.
    /// </summary>
    private ObservableCollection<PointsVSSurfaceCompareM> _unusedPointsColl = new();
    private ObservableCollection<PointsVSSurfaceCompareM> _pointsByAlignmentReportColl = new();
    private ObservableCollection<string> _alignments = new();
    private ObservableCollection<string> _pointGroups = new();

    /// <summary>The number of decimals of the coordinates, as text.</summary>
    public string Precision { get => _precision; set { SetProperty(ref _precision, value); OnPropertyChanged(nameof(Precision)); } }
    public bool IsRegFormat { get => _isRegFormat; set { SetProperty(ref _isRegFormat, value); OnPropertyChanged(nameof(IsRegFormat)); } }
    public string ReportFilePath { get => _reportFilePath; set { SetProperty(ref _reportFilePath, value); OnPropertyChanged(nameof(ReportFilePath)); } }
    public string? SelectedAlignment { get => _selectedAlignment; set { SetProperty(ref _selectedAlignment, value); OnPropertyChanged(nameof(SelectedAlignment)); } }
    public string? SelectedPointGroup { get => _selectedPointGroup; set { SetProperty(ref _selectedPointGroup, value); OnPropertyChanged(nameof(SelectedPointGroup)); } }
    public bool IsUnused { get => _isUnused; set { SetProperty(ref _isUnused, value); OnPropertyChanged(nameof(IsUnused)); } }
    public ObservableCollection<PointsVSSurfaceCompareM> UnusedPointsColl { get => _unusedPointsColl; set { SetProperty(ref _unusedPointsColl, value); OnPropertyChanged(nameof(UnusedPointsColl)); } }
    public ObservableCollection<PointsVSSurfaceCompareM> PointsByAlignmentReportColl { get => _pointsByAlignmentReportColl; set { SetProperty(ref _pointsByAlignmentReportColl, value); OnPropertyChanged(nameof(PointsByAlignmentReportColl)); } }
    public ObservableCollection<string> Alignments { get => _alignments; set { SetProperty(ref _alignments, value); OnPropertyChanged(nameof(Alignments)); } }
    public ObservableCollection<string> PointGroups { get => _pointGroups; set { SetProperty(ref _pointGroups, value); OnPropertyChanged(nameof(PointGroups)); } }

    /// <summary>
    /// Three decimals, CSV, the report beside the user's documents.
    /// </summary>
    public static ReportPointsByAlingmentSettingsM GetDefaults()
    {
        // Sets Precision and IsRegFormat to the values the field initializers already give, so the
        // result equals a plain new instance.
        return new ReportPointsByAlingmentSettingsM
        {
            Precision = "3",
            IsRegFormat = false
        };
    }
}

/// <summary>
/// A point number and its sort key (station and offset as fixed-width text); sorted by the key.
/// </summary>
public class SortByLSOffsM : IComparable
{
    public string LengthOffsStation { get; set; } = "";
    public uint PntNumb { get; set; }

    /// <summary>
    /// Compares character codes ordinally, e.g. "0100.00" comes before "0200.00", but "100.00"
    /// comes after "0200.00" because '1' is greater than '0'. A null argument or one of another
    /// type gives a null key, which every key here is greater than.
    /// </summary>
    public int CompareTo(object? obj) => string.CompareOrdinal(LengthOffsStation, (obj as SortByLSOffsM)?.LengthOffsStation);
}
