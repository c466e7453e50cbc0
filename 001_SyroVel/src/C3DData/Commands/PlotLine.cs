/*
 * Defines the row records that the plotting code fills and passes to the shared HTM object. A base
 * class carries the row kind, a horizontal row adds the alignment name and X/Y, and a vertical row
 * adds the profile name and Z. Every value field is nullable and the constructors set all of them
 * to null, so a row holds only what its producer assigns. For example, a profile-name row carries
 * only ProfileName, and an end-point row carries only Chainage, Z and TypeOfPoint.
 */
namespace SyroVel.C3DData.Commands {
    /// <summary>
    /// Base class for plot rows. Its only field is the row kind, which each subclass constructor
    /// sets because this constructor takes no arguments.
    /// </summary>
    public abstract class PlotLine {
        private PLOT_LINE_TYPE _plotLineType;
        public PLOT_LINE_TYPE PlotLineType {
            get => _plotLineType;
            set => _plotLineType = value;
        }
        protected PlotLine() {
        }
    }
    /// <summary>
    /// Horizontal-table row. The nullable fields let an unset element number, length or coordinate
    /// be told apart from zero.
    /// </summary>
    public class PlotHLine : PlotLine {
        private string _alignmentName;
        private int? _element;
        private TYPE_OF_ELEMENT? _typeOfElement;
        private string _specification;
        private double? _length;
        private double? _chainage;
        private double? _x;
        private double? _y;
        private TYPE_OF_POINT? _typeOfPoint;
        public string AlignmentName {
            get => _alignmentName;
            set => _alignmentName = value;
        }
        public int? Element {
            get => _element;
            set => _element = value;
        }
        public TYPE_OF_ELEMENT? TypeOfElement {
            get => _typeOfElement;
            set => _typeOfElement = value;
        }
        public string Specification {
            get => _specification;
            set => _specification = value;
        }
        public double? Length {
            get => _length;
            set => _length = value;
        }
        public double? Chainage {
            get => _chainage;
            set => _chainage = value;
        }
        public double? X {
            get => _x;
            set => _x = value;
        }
        public double? Y {
            get => _y;
            set => _y = value;
        }
        public TYPE_OF_POINT? TypeOfPoint {
            get => _typeOfPoint;
            set => _typeOfPoint = value;
        }
        /// <summary>
        /// Explicitly nulls every field, matching their default values, so a new row is empty apart
        /// from its kind.
        /// </summary>
        public PlotHLine(PLOT_LINE_TYPE plotLineType) :base() {
            PlotLineType = plotLineType;
            AlignmentName = null;
            Element = null;
            TypeOfElement = null;
            Specification = null;
            Length = null;
            Chainage = null;
            X = null;
            Y = null;
            TypeOfPoint = null;
        }
    }
    /// <summary>
    /// Vertical-table row, mirroring PlotHLine but with ProfileName in place of AlignmentName and a
    /// single Z elevation in place of X and Y.
    /// </summary>
    public class PlotVLine : PlotLine
    {
        private string _profileName;
        private int? _element;
        private TYPE_OF_ELEMENT? _typeOfElement;
        private string _specification;
        private double? _length;
        private double? _chainage;
        private double? _z;
        private TYPE_OF_POINT? _typeOfPoint;
        public string ProfileName
        {
            get => _profileName;
            set => _profileName = value;
        }
        public int? Element
        {
            get => _element;
            set => _element = value;
        }
        public TYPE_OF_ELEMENT? TypeOfElement
        {
            get => _typeOfElement;
            set => _typeOfElement = value;
        }
        public string Specification
        {
            get => _specification;
            set => _specification = value;
        }
        public double? Length
        {
            get => _length;
            set => _length = value;
        }
        public double? Chainage
        {
            get => _chainage;
            set => _chainage = value;
        }
        public double? Z
        {
            get => _z;
            set => _z = value;
        }
        public TYPE_OF_POINT? TypeOfPoint
        {
            get => _typeOfPoint;
            set => _typeOfPoint = value;
        }
        public PlotVLine(PLOT_LINE_TYPE plotLineType) : base()
        {
            PlotLineType = plotLineType;
            ProfileName = null;
            Element = null;
            TypeOfElement = null;
            Specification = null;
            Length = null;
            Chainage = null;
            Z = null;
            TypeOfPoint = null;
        }
    }
}
