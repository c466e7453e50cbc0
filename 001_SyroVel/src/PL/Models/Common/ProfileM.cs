using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.Common
{
    /// <summary>
    /// Represents a profile in the design hierarchy for use in earthwork calculations.
    /// A profile is a vertical slice through an alignment showing elevations at specific intervals.
    /// Profiles are used to define cross-sectional geometry for volumetric calculations.
    /// </summary>
    public class ProfileM : BaseM, IFilterItem
    {
        string _name;
        /// <summary>
        /// The parent is kept only by name. No reference to an AlingmentM object is stored, so a
        /// renamed alignment breaks the link.
        /// </summary>
        string _parentAlignmentName;
        /// <summary>
        /// AutoCAD handles persist with the drawing, unlike ObjectIds. A stored handle string can
        /// therefore find the profile again after the drawing is reopened.
        /// </summary>
        string _profileHandle;
        bool _isSelected;

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(Name)); OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// Gets or sets the name of the parent alignment to which this profile belongs.
        /// </summary>
        public string AlignmentName
        {
            get { return _parentAlignmentName; }
            set { SetProperty(ref _parentAlignmentName, value, nameof(AlignmentName)); OnPropertyChanged(nameof(AlignmentName)); }
        }

        /// <summary>
        /// Gets or sets the unique handle identifier of the profile in the AutoCAD database.
        /// </summary>
        public string ProfileHandle
        {
            get { return _profileHandle; }
            set { SetProperty(ref _profileHandle, value, nameof(ProfileHandle)); OnPropertyChanged(nameof(ProfileHandle)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this profile is selected for calculation.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, nameof(IsSelected)); OnPropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileM"/> class.
        /// </summary>
        public ProfileM()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileM"/> class with a specified name.
        /// </summary>
        /// <param name="name">The name of the profile.</param>
        public ProfileM(string name)
        {
            // Assigning through the property raises change notifications during construction.
            // AlignmentName and ProfileHandle stay null, and IsSelected stays false.
            this.Name = name;
        }
    }
}
