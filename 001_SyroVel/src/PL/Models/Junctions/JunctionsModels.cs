using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.Junctions;

/// <summary>
/// A node of the junction tree: a main alignment, a crossing alignment, a crossing point (its
/// Point3d in EntityAttached) or a profile of the crossing alignment.
/// </summary>
public class JunctionM : BaseM
{
    private ObjectId _id;
    private string _title = "";
    private bool _isChecked;
    private C3DEntityType _c3dEntityType;
    private List<JunctionM> _subItems = new();

    public ObjectId Id { get => _id; set { SetProperty(ref _id, value); OnPropertyChanged(nameof(Id)); } }
    public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }
    public bool IsChecked { get => _isChecked; set { SetProperty(ref _isChecked, value); OnPropertyChanged(nameof(IsChecked)); } }
    public C3DEntityType C3DEntityType { get => _c3dEntityType; set { SetProperty(ref _c3dEntityType, value); OnPropertyChanged(nameof(C3DEntityType)); } }
    public List<JunctionM> SubItems { get => _subItems; set { SetProperty(ref _subItems, value); OnPropertyChanged(nameof(SubItems)); } }
    [JsonIgnore]
    public JunctionM? ParentItem { get; set; }
    [JsonIgnore]
    public object? EntityAttached { get; set; }
}

/// <summary>
/// A junction tree node as saved. Two nodes are equal when they stand for the same tree (Id,
/// title, type and sub-items), whatever their ticks, so saved ticks can be laid on the current tree.
/// </summary>
public class JunctionDto
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsChecked { get; set; }
    public C3DEntityType C3DEntityType { get; set; }
    public List<JunctionDto>? SubItems { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is JunctionDto other && Id == other.Id && Title == other.Title && C3DEntityType == other.C3DEntityType
            && (SubItems ?? new List<JunctionDto>()).SequenceEqual(other.SubItems ?? new List<JunctionDto>());
    }

    public override int GetHashCode() => (Id + Title).GetHashCode();
}

/// <summary>
/// The junction tree of the drawing.
/// </summary>
public class JunctionsSettingsM : BaseM
{
    private ObservableCollection<JunctionM> _junctionsColl = new();

    public ObservableCollection<JunctionM> JunctionsColl { get => _junctionsColl; set { SetProperty(ref _junctionsColl, value); OnPropertyChanged(nameof(JunctionsColl)); } }
}

/// <summary>
/// The dialog's lists beside the junction tree.
/// </summary>
public class JunctionsCollectionsM : BaseM
{
}
