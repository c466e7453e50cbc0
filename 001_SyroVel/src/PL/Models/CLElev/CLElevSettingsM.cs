/*
 * Holds the target layer, text height and erase choice of the centre line elevations command, with
 * fixed defaults.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CLElev
{
    /// <summary>Settings of the centre line elevations: target layer, text height (plotted units) and erasing.</summary>
    public class CLElevSettingsM : BaseM
    {
        /// <summary>
        /// The field starts as a new LayerM, so SelectedLayer is never null until something assigns
        /// null.
        /// </summary>
        private LayerM _selectedLayer = new();
        public LayerM SelectedLayer { get => _selectedLayer; set { SetProperty(ref _selectedLayer, value); OnPropertyChanged(nameof(SelectedLayer)); } }

        private bool _isErasePreviousElevations;
        public bool IsErasePreviousElevations { get => _isErasePreviousElevations; set { SetProperty(ref _isErasePreviousElevations, value); OnPropertyChanged(nameof(IsErasePreviousElevations)); } }

        private double _textHeight;
        public double TextHeight { get => _textHeight; set { SetProperty(ref _textHeight, value); OnPropertyChanged(nameof(TextHeight)); } }

        /// <summary>
        /// Defaults are the same for every drawing: layer Z_TEST_HEIGHTS, previous elevations
        /// erased, and text height 2.5.
        /// </summary>
        public static CLElevSettingsM GetDefaults(CLElevCollectionsM colls)
        {
            return new CLElevSettingsM
            {
                SelectedLayer = new LayerM("Z_TEST_HEIGHTS"),
                IsErasePreviousElevations = true,
                TextHeight = 2.5
            };
        }
    }
}
