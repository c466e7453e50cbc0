/*
 * Holds the drawing layers as an ObservableCollection of LayerM, the list that
 * DisAndRegToDrawingSettingsM.GetDefaults takes its default DIS and REG layers from.
 */
using SyroVel.Core.MVVM;
using SyroVel.Utils;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.DisAndRegToDrawing
{
    public class DisAndRegToDrawingCollectionsM : BaseM
    {
        private ObservableCollection<LayerM> _layerColl;

        public ObservableCollection<LayerM> LayerColl
        {
            get
            {
                return _layerColl;
            }
            set
            {
                _layerColl = value;
            }
        }

        public DisAndRegToDrawingCollectionsM()
        {
        }
    }
}
