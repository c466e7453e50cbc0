using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.PLine2Plof;

/// <summary>
/// An alignment the layout profiles can be made along.
/// </summary>
public class PLine2PlofAlignmentM : BaseM, IFilterItem
{
    private string _name = "";

    public string Name { get => _name; set { SetProperty(ref _name, value); OnPropertyChanged(nameof(Name)); } }

    public PLine2PlofAlignmentM() { }

    public PLine2PlofAlignmentM(string name) { _name = name; }

    public override string ToString() => Name;
}

/// <summary>
/// The drawing's alignments and the picked 3D polylines.
/// </summary>
public class PLine2PlofCollectionsM : BaseM
{
    private ObservableCollection<PLine2PlofAlignmentM> _alignmentColl = new();
    private ObservableCollection<ObjectId> _polylinesColl = new();

    public ObservableCollection<PLine2PlofAlignmentM> AlignmentColl { get => _alignmentColl; set { SetProperty(ref _alignmentColl, value); OnPropertyChanged(nameof(AlignmentColl)); } }
    public ObservableCollection<ObjectId> PolylinesColl { get => _polylinesColl; set { SetProperty(ref _polylinesColl, value); OnPropertyChanged(nameof(PolylinesColl)); } }
}

/// <summary>
/// The alignment chosen for the profiles.
/// </summary>
public class PLine2PlofSettingsM : BaseM
{
    private PLine2PlofAlignmentM? _selectedAlignment;

    public PLine2PlofAlignmentM? SelectedAlignment { get => _selectedAlignment; set { SetProperty(ref _selectedAlignment, value); OnPropertyChanged(nameof(SelectedAlignment)); } }

    /// <summary>
    /// The first alignment of the drawing, null when it has none.
    /// </summary>
    public static PLine2PlofSettingsM GetDefaults(PLine2PlofCollectionsM? collections)
    {
        return new PLine2PlofSettingsM { SelectedAlignment = collections?.AlignmentColl.FirstOrDefault() };
    }
}
