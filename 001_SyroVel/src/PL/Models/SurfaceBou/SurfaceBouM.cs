/*
 * Holds the options for the SurfaceBou tool: ground surfaces and the chosen one, show and remove
 * flags, mid-ordinate distance choices, and how a layer is picked. IsManualy and IsByLayer act as
 * a pair. Each setter updates IsLayerEnabled and may clear the other flag before storing its own
 * value.
 */
using SyroVel.Core.MVVM;
using SyroVel.Services;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.GraphicsInterface;

namespace SyroVel.PL.Models.SurfaceBou
{
    public class SurfaceBouM : BaseM
    {
        private ObservableCollection<SurfaceM> grounds;
        public ObservableCollection<SurfaceM> Grounds
        {
            get => grounds;
            set
            {
                SetProperty(ref grounds, value);
                OnPropertyChanged(nameof(Grounds));
            }
        }

        private SurfaceM selectedGround;
        public SurfaceM SelectedGround
        {
            get => selectedGround;
            set
            {
                SetProperty(ref selectedGround, value);
                OnPropertyChanged(nameof(SelectedGround));
            }
        }


        private bool isShow;

        public bool IsShow
        {
            get => isShow;
            set
            {
                SetProperty(ref isShow, value);
                OnPropertyChanged(nameof(IsShow));
            }
        }

        private bool isRemove;

        public bool IsRemove
        {
            get => isRemove;
            set
            {
                SetProperty(ref isRemove, value);
                OnPropertyChanged(nameof(IsRemove));
            }
        }

        private ObservableCollection<string> midOrdinateDistanceColl;
        public ObservableCollection<string> MidOrdinateDistanceColl
        {
            get => midOrdinateDistanceColl;
            set
            {
                SetProperty(ref midOrdinateDistanceColl, value);
                OnPropertyChanged(nameof(MidOrdinateDistanceColl));
            }
        }

        private string selectedMidOrdinateDistance;
        public string SelectedMidOrdinateDistance
        {
            get => selectedMidOrdinateDistance;
            set
            {
                SetProperty(ref selectedMidOrdinateDistance, value);
                OnPropertyChanged(nameof(MidOrdinateDistanceColl));
            }
        }


        private bool isManualy;
        public bool IsManualy
        {
            get => isManualy;
            set
            {
                // Switching manual on disables the layer choice and clears IsByLayer. Switching it
                // off re-enables the layer choice but leaves IsByLayer false. Example: from
                // IsByLayer true, setting IsManualy true gives IsLayerEnabled false and IsByLayer
                // false.
                if (value)
                {
                    IsLayerEnabled = false;
                    IsByLayer = false;
                }
                else
                {
                    IsLayerEnabled = true;
                }
                SetProperty(ref isManualy, value);
                OnPropertyChanged(nameof(IsManualy));
            }
        }

        private bool isByLayer;
        public bool IsByLayer
        {
            get => isByLayer;
            set
            {
                // Switching by-layer on enables the layer choice and clears IsManualy, whose false
                // branch enables it again. The false branches never set the other flag, which is
                // what stops the two setters from calling each other without end.
                if (value)
                {
                    IsLayerEnabled = true;
                    IsManualy = false;
                }
                else
                {
                    // Because the two false branches differ, the final IsLayerEnabled depends on
                    // which flag was set last. Clearing IsByLayer disables the layer choice even
                    // when IsManualy is also false.
                    IsLayerEnabled = false;
                }
                SetProperty(ref isByLayer, value);
                OnPropertyChanged(nameof(IsByLayer));
            }
        }

        private bool isLayerEnabled;
        public bool IsLayerEnabled
        {
            get => isLayerEnabled;
            set
            {
                SetProperty(ref isLayerEnabled, value);
                OnPropertyChanged(nameof(IsLayerEnabled));
            }
        }

        private ObservableCollection<LayerM> layers;
        public ObservableCollection<LayerM> Layers
        {
            get => layers;
            set
            {
                SetProperty(ref layers, value);
                OnPropertyChanged(nameof(Layers));
            }
        }
        private LayerM selectedLayer;
        public LayerM SelectedLayer
        {
            get => selectedLayer;
            set
            {
                SetProperty(ref selectedLayer, value);
                OnPropertyChanged(nameof(SelectedLayer));
            }
        }
    }
}
