/*
 * Keeps the chosen point group, alignment and surface names and the CSV path, and rebuilds them
 * against the current drawing. The overload with saved settings first calls the one-argument
 * overload for the first name of each list. It then keeps a saved name only where the list still
 * contains it, and always carries the CSV path over. Newtonsoft.Json skips _vm, so only the names
 * and the path are saved.
 */
using Newtonsoft.Json;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Linq;

namespace SyroVel.PL.Models.PointsVSSurfaceCompare
{
    /// <summary>The chosen point group, alignment and surface (by name) and the last CSV file.</summary>
    public class PointsVSSurfaceCompareSettingsM : BaseM
    {
        /// <summary>The view model the settings belong to; not saved.</summary>
        [JsonIgnore] public ICommandInfo? _vm;

        private string? _selectedPointGroup;
        public string? SelectedPointGroup { get => _selectedPointGroup; set { SetProperty(ref _selectedPointGroup, value); OnPropertyChanged(nameof(SelectedPointGroup)); } }

        private string? _selectedAlignment;
        public string? SelectedAlignment { get => _selectedAlignment; set { SetProperty(ref _selectedAlignment, value); OnPropertyChanged(nameof(SelectedAlignment)); } }

        private string? _selectedTargetSurface;
        public string? SelectedTargetSurface { get => _selectedTargetSurface; set { SetProperty(ref _selectedTargetSurface, value); OnPropertyChanged(nameof(SelectedTargetSurface)); } }

        private string _exportDataFilePath = "";
        public string ExportDataFilePath { get => _exportDataFilePath; set { SetProperty(ref _exportDataFilePath, value); OnPropertyChanged(nameof(ExportDataFilePath)); } }

        /// <summary>The first of each list.</summary>
        public static PointsVSSurfaceCompareSettingsM GetDefaults(PointsVSSurfaceCompareCollectionsM coll)
        {
            // On an empty list FirstOrDefault gives null, so a drawing without alignments leaves
            // SelectedAlignment null.
            return new PointsVSSurfaceCompareSettingsM
            {
                SelectedPointGroup = coll.PointGroupColl.FirstOrDefault(),
                SelectedAlignment = coll.AlignmentColl.FirstOrDefault(),
                SelectedTargetSurface = coll.SurfaceColl.FirstOrDefault()
            };
        }

        /// <summary>The saved choices that still stand in the drawing; the first of the list for the others.</summary>
        public static PointsVSSurfaceCompareSettingsM GetDefaults(PointsVSSurfaceCompareCollectionsM coll, PointsVSSurfaceCompareSettingsM saved)
        {
            var settings = GetDefaults(coll);
            // Names are compared as strings by value; a saved name absent from the list keeps the
            // first-of-list choice, e.g. saved "EG" with surfaces "FG" and "TOP" yields "FG".
            if (coll.PointGroupColl.Contains(saved.SelectedPointGroup)) settings.SelectedPointGroup = saved.SelectedPointGroup;
            if (coll.AlignmentColl.Contains(saved.SelectedAlignment)) settings.SelectedAlignment = saved.SelectedAlignment;
            if (coll.SurfaceColl.Contains(saved.SelectedTargetSurface)) settings.SelectedTargetSurface = saved.SelectedTargetSurface;
            // The path is copied unconditionally; nothing here checks that the file or folder
            // still exists.
            settings.ExportDataFilePath = saved.ExportDataFilePath;
            return settings;
        }
    }
}
