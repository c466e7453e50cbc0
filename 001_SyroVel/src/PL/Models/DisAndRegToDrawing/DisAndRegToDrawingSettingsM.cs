/*
 * Holds the choices for putting DIS and REG file data into a drawing: whether each file type is
 * used, its path, its import option and its target LayerM. The properties only read and write
 * their backing fields, and their setters raise no change notification. GetDefaults builds an
 * instance whose two layers both come from the first entry of a given layer collection, and every
 * other field keeps its default value.
 */
using SyroVel.Core.MVVM;
using SyroVel.Utils;
using SyroVel.PL.Models.ImportDisReg;
using System.Linq;

namespace SyroVel.PL.Models.DisAndRegToDrawing
{
    public class DisAndRegToDrawingSettingsM : BaseM
    {
        /// <summary>
        /// IsRegFile and IsDisFile are independent flags; nothing in this class keeps them
        /// exclusive, so both or neither may be true.
        /// </summary>
        private bool _isRegFile;

        private bool _isDisFile;

        private string _regFilePath;

        private string _disFilePath;

        /// <summary>
        /// GetDefaults does not set either import option, so both stay at their enum's default
        /// value.
        /// </summary>
        private ImportDisFileOption _importDISFileOption;

        private ImportRegFileOption _importREGFileOption;

        private LayerM _disLayer;

        private LayerM _regLayer;

        public bool IsRegFile
        {
            get
            {
                return _isRegFile;
            }
            set
            {
                _isRegFile = value;
            }
        }

        public bool IsDisFile
        {
            get
            {
                return _isDisFile;
            }
            set
            {
                _isDisFile = value;
            }
        }

        public string RegFilePath
        {
            get
            {
                return _regFilePath;
            }
            set
            {
                _regFilePath = value;
            }
        }

        public string DisFilePath
        {
            get
            {
                return _disFilePath;
            }
            set
            {
                _disFilePath = value;
            }
        }

        public ImportDisFileOption ImportDISFileOption
        {
            get
            {
                return _importDISFileOption;
            }
            set
            {
                _importDISFileOption = value;
            }
        }

        public ImportRegFileOption ImportREGFileOption
        {
            get
            {
                return _importREGFileOption;
            }
            set
            {
                _importREGFileOption = value;
            }
        }

        public LayerM DisLayer
        {
            get
            {
                return _disLayer;
            }
            set
            {
                _disLayer = value;
            }
        }

        public LayerM RegLayer
        {
            get
            {
                return _regLayer;
            }
            set
            {
                _regLayer = value;
            }
        }

        /// <summary>
        /// No file is chosen; DIS lines become 3D polylines and REG points AutoCAD points, both on
        /// the first layer of the drawing.
        /// </summary>
        public static DisAndRegToDrawingSettingsM GetDefaults(DisAndRegToDrawingCollectionsM disAndRegToDrawingColls)
        {
            // FirstOrDefault yields null for an empty LayerColl, so both layers are then null, and
            // a null LayerColl makes this call throw ArgumentNullException. Both properties get
            // the same LayerM reference, so changing a property of one shows through the other
            // until one layer is reassigned.
            return new DisAndRegToDrawingSettingsM
            {
                DisLayer = disAndRegToDrawingColls.LayerColl.FirstOrDefault(),
                RegLayer = disAndRegToDrawingColls.LayerColl.FirstOrDefault()
            };
        }

        private bool _isAutoOpenOnSelect;
        /// <summary>
        /// Only sets the flag to true; the class has no member that clears it, so once set it stays
        /// set for this instance.
        /// </summary>
        public void SetAutomaticOpen()
        {
            _isAutoOpenOnSelect = true;
        }

        public DisAndRegToDrawingSettingsM()
        {
        }
    }
}
