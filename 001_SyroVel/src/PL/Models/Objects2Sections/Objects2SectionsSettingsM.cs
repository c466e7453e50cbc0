/*
 * Keeps the user's choices for marking objects in profile and section views: the layers to read,
 * the marker block, the elevation sources, the offsets and whether earlier markers are erased.
 * Each property passes its value to BaseM's SetProperty and then calls OnPropertyChanged with its
 * own name, so bound controls follow every change. GetDefaults builds a fresh instance from an
 * Objects2SectionsCollectionsM, so its lists must be filled before the call.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.Objects2Sections
{
    /// <summary>
    /// Settings of the objects to sections command: the layers whose objects are marked, the marker
    /// block, where the elevation comes from in profile views (profile, user elevation or the view's
    /// middle) and in section views (surface or user elevation), the offsets, and erasing.
    /// </summary>
    public class Objects2SectionsSettingsM : BaseM
    {
        /// <summary>
        /// Starts empty, and GetDefaults adds nothing to it, so every layer has to be chosen by the
        /// user.
        /// </summary>
        private ObservableCollection<LayerM> _layerColl = [];
        public ObservableCollection<LayerM> LayerColl { get => _layerColl; set { SetProperty(ref _layerColl, value); OnPropertyChanged(nameof(LayerColl)); } }

        /// <summary>
        /// GetDefaults leaves this null; it takes nothing from the collections' BlockColl.
        /// </summary>
        private BlockM? _selectedBlock;
        public BlockM? SelectedBlock { get => _selectedBlock; set { SetProperty(ref _selectedBlock, value); OnPropertyChanged(nameof(SelectedBlock)); } }

        /// <summary>
        /// Null when the drawing has no profile, because GetDefaults takes FirstOrDefault of an
        /// empty ProfileColl.
        /// </summary>
        private ProfileM? _selectedProfile;
        public ProfileM? SelectedProfile { get => _selectedProfile; set { SetProperty(ref _selectedProfile, value); OnPropertyChanged(nameof(SelectedProfile)); } }

        private SurfaceM? _selectedSurface;
        public SurfaceM? SelectedSurface { get => _selectedSurface; set { SetProperty(ref _selectedSurface, value); OnPropertyChanged(nameof(SelectedSurface)); } }

        /// <summary>
        /// Nothing here keeps IsUseProfileElevation and IsProfileUseUserElevation exclusive:
        /// setting one does not clear the other, and GetDefaults leaves both false.
        /// </summary>
        private bool _isUseProfileElevation;
        public bool IsUseProfileElevation { get => _isUseProfileElevation; set { SetProperty(ref _isUseProfileElevation, value); OnPropertyChanged(nameof(IsUseProfileElevation)); } }

        private bool _isProfileUseUserElevation;
        public bool IsProfileUseUserElevation { get => _isProfileUseUserElevation; set { SetProperty(ref _isProfileUseUserElevation, value); OnPropertyChanged(nameof(IsProfileUseUserElevation)); } }

        /// <summary>
        /// GetDefaults sets this true and leaves IsSectionUseUserElevation false, so section views
        /// start from the surface elevation.
        /// </summary>
        private bool _isUseSectionSurfaceElevation;
        public bool IsUseSectionSurfaceElevation { get => _isUseSectionSurfaceElevation; set { SetProperty(ref _isUseSectionSurfaceElevation, value); OnPropertyChanged(nameof(IsUseSectionSurfaceElevation)); } }

        private bool _isSectionUseUserElevation;
        public bool IsSectionUseUserElevation { get => _isSectionUseUserElevation; set { SetProperty(ref _isSectionUseUserElevation, value); OnPropertyChanged(nameof(IsSectionUseUserElevation)); } }

        private bool _isErasePrevious;
        public bool IsErasePrevious { get => _isErasePrevious; set { SetProperty(ref _isErasePrevious, value); OnPropertyChanged(nameof(IsErasePrevious)); } }

        /// <summary>
        /// Both offsets and both user elevations start at 0.0, since GetDefaults does not set them.
        /// </summary>
        private double _verticalOffset;
        public double VerticalOffset { get => _verticalOffset; set { SetProperty(ref _verticalOffset, value); OnPropertyChanged(nameof(VerticalOffset)); } }

        private double _sectionOffset;
        public double SectionOffset { get => _sectionOffset; set { SetProperty(ref _sectionOffset, value); OnPropertyChanged(nameof(SectionOffset)); } }

        private double _profileElevation;
        public double ProfileElevation { get => _profileElevation; set { SetProperty(ref _profileElevation, value); OnPropertyChanged(nameof(ProfileElevation)); } }

        private double _sectionElevation;
        public double SectionElevation { get => _sectionElevation; set { SetProperty(ref _sectionElevation, value); OnPropertyChanged(nameof(SectionElevation)); } }

        /// <summary>The first profile and surface of the drawing; elevations from the surface in
        /// section views, earlier markers erased.</summary>
        public static Objects2SectionsSettingsM GetDefaults(Objects2SectionsCollectionsM colls)
        {
            // The object initializer runs each setter in turn, so each assignment raises its
            // change notice on the new object before it is returned.
            return new Objects2SectionsSettingsM
            {
                SelectedProfile = colls.ProfileColl.FirstOrDefault(),
                SelectedSurface = colls.SurfaceColl.FirstOrDefault(),
                IsUseSectionSurfaceElevation = true,
                IsErasePrevious = true
            };
        }
    }
}
