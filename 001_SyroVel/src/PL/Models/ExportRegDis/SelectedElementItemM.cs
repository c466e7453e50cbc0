/*
 * Holds one drawing element found for the Reg/Dis export: its name, layer, elevation range,
 * ObjectId and type strings. Each is a bindable property that raises a change notice when set.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.ExportRegDis
{
    /// <summary>
    /// One element of the drawing found for the export, with its elevation range; only the ones
    /// in use are written.
    /// </summary>
    public class SelectedElementItemM : BaseM
    {
        private string _name = "";
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _layer = "";
        public string Layer
        {
            get => _layer;
            set
            {
                SetProperty(ref _layer, value);
                OnPropertyChanged(nameof(Layer));
            }
        }

        /// <summary>
        /// When IsIgnoreZ is set in the export settings, an element whose MinElevation is zero or
        /// below is left out.
        /// </summary>
        private double _minElevation;
        public double MinElevation
        {
            get => _minElevation;
            set
            {
                SetProperty(ref _minElevation, value);
                OnPropertyChanged(nameof(MinElevation));
            }
        }

        private double _maxElevation;
        public double MaxElevation
        {
            get => _maxElevation;
            set
            {
                SetProperty(ref _maxElevation, value);
                OnPropertyChanged(nameof(MaxElevation));
            }
        }

        /// <summary>
        /// Starts false, so a new item is not written until it is marked in use.
        /// </summary>
        private bool _isInUse;
        public bool IsInUse
        {
            get => _isInUse;
            set
            {
                SetProperty(ref _isInUse, value);
                OnPropertyChanged(nameof(IsInUse));
            }
        }

        /// <summary>
        /// Holds ObjectId.Null, the struct's default value, until an id is assigned.
        /// </summary>
        private ObjectId _acadId;
        public ObjectId AcadId
        {
            get => _acadId;
            set
            {
                SetProperty(ref _acadId, value);
                OnPropertyChanged(nameof(AcadId));
            }
        }

        /// <summary>
        /// ElementType and OutputType are free strings, empty until set.
        /// </summary>
        private string _elementType = "";
        public string ElementType
        {
            get => _elementType;
            set
            {
                SetProperty(ref _elementType, value);
                OnPropertyChanged(nameof(ElementType));
            }
        }

        private string _outputType = "";
        public string OutputType
        {
            get => _outputType;
            set
            {
                SetProperty(ref _outputType, value);
                OnPropertyChanged(nameof(OutputType));
            }
        }
    }
}
