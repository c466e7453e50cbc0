using System.Collections.Generic;

using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Common;

namespace SyroVel.PL.Models.Common;

/// <summary>
/// Represents a horizontal alignment in the design project for use in earthwork calculations.
/// An alignment defines the centerline path of a road, highway, or other linear infrastructure.
/// This class manages alignment selection, profile association, and calculation settings.
/// </summary>
public class AlingmentM : BaseM, IFilterItem
{
    private string _name;
    private bool _isSelected;
    private bool _deletePreviouslyAdded;
    /// <summary>
    /// This is a plain List, so adding or removing profiles raises no notification. Assign a new
    /// list through Profiles to make bound views refresh.
    /// </summary>
    private List<ProfileM> _profiles;
    /// <summary>
    /// Nothing checks that the selected profile is one of Profiles. It can be set independently or
    /// left null.
    /// </summary>
    private ProfileM _selectedProfile;

    /// <summary>
    /// Gets or sets the name of the alignment.
    /// </summary>
    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value, nameof(Name)); OnPropertyChanged(nameof(Name)); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this alignment is selected for earthwork calculations.
    /// </summary>
    public bool IsSelected
    {
        get { return _isSelected; }
        set { SetProperty(ref _isSelected, value, nameof(IsSelected)); OnPropertyChanged(nameof(IsSelected)); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether previously created annotation entities
    /// for this alignment should be deleted before creating new ones.
    /// </summary>
    public bool DeletePreviouslyAdded
    {
        get { return _deletePreviouslyAdded; }
        set { SetProperty(ref _deletePreviouslyAdded, value, nameof(DeletePreviouslyAdded)); OnPropertyChanged(nameof(DeletePreviouslyAdded)); }
    }

    /// <summary>
    /// Gets or sets the list of profiles associated with this alignment.
    /// </summary>
    public List<ProfileM> Profiles
    {
        get { return _profiles; }
        set { SetProperty(ref _profiles, value, nameof(Profiles)); OnPropertyChanged(nameof(Profiles)); }
    }

    /// <summary>
    /// Gets or sets the selected finished ground profile for this alignment.
    /// The finished ground profile represents the target design elevation.
    /// </summary>
    public ProfileM SelectedProfile
    {
        get { return _selectedProfile; }
        set { SetProperty(ref _selectedProfile, value, nameof(SelectedProfile)); OnPropertyChanged(nameof(SelectedProfile)); }
    }

    public AlingmentM()
    {
        // The target type makes this an empty List<ProfileM>, so Profiles is never null unless
        // null is assigned later.
        Profiles = [];
    }
}
