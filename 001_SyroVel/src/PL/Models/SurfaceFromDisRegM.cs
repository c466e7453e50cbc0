/*
 * Holds the options for building a surface from three input files: a checkbox and a path for each
 * file, the target surface name, a zoom flag and two optional length limits. The view model stores
 * browsed paths here, and its converters read those paths and the surface name back. The setters
 * only store the value and raise no change notification.
 */
namespace SyroVel.PL.Models
{
    public class SurfaceFromDisRegM : BaseM
    {
        /// <summary>
        /// By default all three input files are selected.
        /// </summary>
        private bool _IsRegFileChecked = true;
        private bool _IsDisFileChecked = true;
        private bool _IsBouFileChecked = true;
        private string _RegFilePath = string.Empty;
        private string _DisFilePath = string.Empty;
        private string _BouFilePath = string.Empty;
        private string _SurfaceName = string.Empty;
        private bool _IsZoomToTargetSurface = true;
        /// <summary>
        /// The triangle and line limits start disabled. Their values, 3.0 and 1.0, apply only when
        /// IsMaxTriangleLength or IsMaxLineLength is true.
        /// </summary>
        private double _MaxTriangleLength = 3.0;
        private bool _IsMaxTriangleLength = false;
        private bool _IsMaxLineLength = false;
        private double _MaxLineLength = 1.0;

        public bool IsRegFileChecked
        {
            get { return _IsRegFileChecked; }
            set { _IsRegFileChecked = value; }
        }

        public bool IsDisFileChecked
        {
            get { return _IsDisFileChecked; }
            set { _IsDisFileChecked = value; }
        }

        public bool IsBouFileChecked
        {
            get { return _IsBouFileChecked; }
            set { _IsBouFileChecked = value; }
        }

        public string RegFilePath
        {
            get { return _RegFilePath; }
            set { _RegFilePath = value; }
        }

        public string DisFilePath
        {
            get { return _DisFilePath; }
            set { _DisFilePath = value; }
        }

        public string BouFilePath
        {
            get { return _BouFilePath; }
            set { _BouFilePath = value; }
        }

        public string SurfaceName
        {
            get { return _SurfaceName; }
            set { _SurfaceName = value; }
        }

        public bool IsZoomToTargetSurface
        {
            get { return _IsZoomToTargetSurface; }
            set { _IsZoomToTargetSurface = value; }
        }

        /// <summary>
        /// MaxTriangleLength and MaxLineLength accept any double; nothing here checks for zero or
        /// negative values.
        /// </summary>
        public double MaxTriangleLength
        {
            get { return _MaxTriangleLength; }
            set { _MaxTriangleLength = value; }
        }

        public bool IsMaxTriangleLength
        {
            get { return _IsMaxTriangleLength; }
            set { _IsMaxTriangleLength = value; }
        }
        
        public bool IsMaxLineLength
        {
            get { return _IsMaxLineLength; }
            set { _IsMaxLineLength = value; }
        }
        
        public double MaxLineLength
        {
            get { return _MaxLineLength; }
            set { _MaxLineLength = value; }
        }

        public SurfaceFromDisRegM() // если вызвано из лисп, то это конструктор воспринимается как конструктор по умолчанию, и никакие добавленные конструкторы не заменят этот.
        {
            CommandsInitialization();
        }

        /// <summary>
        /// Returns a fresh instance with the field defaults above, the same as calling the
        /// constructor directly.
        /// </summary>
        public static SurfaceFromDisRegM GetDefaults()
        {
            SurfaceFromDisRegM o = new SurfaceFromDisRegM();

            return o;
        }

        private void CommandsInitialization() // данный метод вызывается внутри конструктора
        {
        }
    }
}
