using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.FastProfiles;

/// <summary>
/// One alignment of the drawing; a ticked one gets a surface profile and a profile view.
/// </summary>
public class FastProfilesProfileM : BaseM
{
    private bool _isChecked;
    private string _alignmentName = "";

    public bool IsChecked { get => _isChecked; set { SetProperty(ref _isChecked, value); OnPropertyChanged(nameof(IsChecked)); } }
    public string AlignmentName { get => _alignmentName; set { SetProperty(ref _alignmentName, value); OnPropertyChanged(nameof(AlignmentName)); } }
}

/// <summary>
/// The drawing's alignments and surfaces, as the dialog lists them.
/// </summary>
public class FastProfilesCollectionsM : BaseM
{
    private ObservableCollection<FastProfilesProfileM> _profilesColl = new();
    private ObservableCollection<SurfaceM> _surfacesColl = new();

    public ObservableCollection<FastProfilesProfileM> ProfilesColl { get => _profilesColl; set { SetProperty(ref _profilesColl, value); OnPropertyChanged(nameof(ProfilesColl)); } }
    public ObservableCollection<SurfaceM> SurfacesColl { get => _surfacesColl; set { SetProperty(ref _surfacesColl, value); OnPropertyChanged(nameof(SurfacesColl)); } }
}

/// <summary>
/// The surface the profiles are sampled from.
/// </summary>
public class FastProfilesSettingsM : BaseM
{
    private SurfaceM? _selectedSurface;

    public SurfaceM? SelectedSurface { get => _selectedSurface; set { SetProperty(ref _selectedSurface, value); OnPropertyChanged(nameof(SelectedSurface)); } }

    /// <summary>
    /// The first surface of the drawing, null when it has none.
    /// </summary>
    public static FastProfilesSettingsM GetDefaults(FastProfilesCollectionsM collections)
    {
        return new FastProfilesSettingsM { SelectedSurface = collections.SurfacesColl.FirstOrDefault() };
    }
}
