/*
 * Holds the lists the objects to sections dialog offers; Objects2SectionsSettingsM.GetDefaults
 * takes the first profile and surface from them, and replacing a whole list raises no change
 * notice.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.Objects2Sections
{
    /// <summary>The drawing's layers, block definitions, profiles and surfaces to choose from.</summary>
    public class Objects2SectionsCollectionsM : BaseM
    {
        public ObservableCollection<LayerM> LayerColl { get; set; } = [];
        public ObservableCollection<BlockM> BlockColl { get; set; } = [];
        public ObservableCollection<ProfileM> ProfileColl { get; set; } = [];
        public ObservableCollection<SurfaceM> SurfaceColl { get; set; } = [];
    }
}
