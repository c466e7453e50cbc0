/*
 * Holds the point groups and alignments that can be chosen for rotating points by alignment, each
 * kept as a replaceable observable collection.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RotatePointsByAlignment;

public class RotatePointsByAlignmentCollectionsM : BaseM
{
    #region private members
    /// <summary>
    /// Both collections start null. RotatePointsByAlignmentSettingsM.GetDefaults calls
    /// FirstOrDefault on each of them, so both must be assigned before defaults are built, or that
    /// call throws.
    /// </summary>
    private ObservableCollection<PointGroupM> _pointGroupColl;
    private ObservableCollection<RotateAlignment> _alignmentColl;
    #endregion
    #region public members
    /// <summary>
    /// Kolekcija Grupe tačaka u trenutnom dokumentu
    /// </summary>
    public ObservableCollection<PointGroupM> PointGroupColl
    {
        get => _pointGroupColl;
        set
        {
            SetProperty(ref _pointGroupColl, value);
            OnPropertyChanged(nameof(PointGroupColl));
        }
    }
    /// <summary>
    /// Kolekcija Alignment objekata u trenutnom dokumentu
    /// </summary>
    public ObservableCollection<RotateAlignment> AlignmentColl
    {
        get => _alignmentColl;
        set
        {
            SetProperty(ref _alignmentColl, value);
            OnPropertyChanged(nameof(AlignmentColl));
        }
    }
    #endregion
}
