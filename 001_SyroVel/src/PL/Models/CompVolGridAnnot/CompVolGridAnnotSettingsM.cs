using SyroVel.Core.MVVM;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace SyroVel.PL.Models.CompVolGridAnnot
{
    /// <summary>
    /// This class defines the configuration settings for the Compute Volume Grid Annotation module.
    /// It serves as a container for all parameters required to customize the behavior of the volume
    /// comparison grid annotation process. This includes settings for layer name prefixes, table
    /// visibility options, the clearing of reports from previous runs, and report configuration.
    /// The grid base point and angle are excluded from JSON serialization.
    /// </summary>
    public class CompVolGridAnnotSettingsM : BaseM
    {
        // Annotation Modul
        private string _annotationGrid;
        /// <summary>
        /// Base and comparison surfaces are kept as names, not as SurfaceM objects. They have to be
        /// matched against the drawing's surfaces by name.
        /// </summary>
        private string _base;
        private string _comparison;
        private string _gridAnnotation;
        private bool _isDrowPointsTable;
        private bool _isDrowGridTable;
        private bool _isUseTINVolumeNameAsLayersPrefix;
        private bool _isErasePreviousReportObjects;
        private bool _pathToExcelReport;
        private bool _isExcelFormat;
        private bool _isOpenReportDirectory;
        //Grid Modul
        private double _lowerLeftPointX;
        private double _lowerLeftPointY;
        private double _upperRightPointX;
        private double _upperRightPointY;
        private double _additionalPointX;
        private double _additionalPointY;
        /// <summary>
        /// Excluded from JSON, as are Grid_Base_Point_Y and Angle. After settings are loaded they
        /// hold 0.0 and have to be set again for each run. Renaming them has no effect on saved
        /// files.
        /// </summary>
        private double _gridBasePointX;
        private double _gridBasePointY;
        private double _angle;
        /// <summary>
        /// The value is stored as given with no range check, so 0 or a negative step passes through
        /// this model. GetDefaults sets 20.0.
        /// </summary>
        private double _stepX;
        private double _stepY;
        /// <summary>
        /// The backing field names differ from the property names. Newtonsoft.Json writes public
        /// properties, so IsBracketsDifference, IsBracketsExisting and IsBracketsDesign are the
        /// keys in saved settings. Renaming a property makes older files lose that value, and
        /// renaming a field does not.
        /// </summary>
        private bool _calculateDifferences;
        private bool _includeExistingShapes;
        private bool _includeDesignShapes;
        private string _selectedTINVolume;
        private string _surfaceStaticsticSelected;

        #region Annotation Modul
        /// <summary>
        /// Gets or sets the name of the Annotation Grid to be used in the drawing.
        /// </summary>
        public string AnnotationGrid
        {
            get { return _annotationGrid; }
            // OnPropertyChanged runs on every assignment, whatever SetProperty decides. Listeners
            // therefore get a notice even when the same value is assigned again, and the other
            // setters here follow the same pattern.
            set { SetProperty(ref _annotationGrid, value, nameof(AnnotationGrid)); OnPropertyChanged(nameof(AnnotationGrid)); }
        }

        /// <summary>
        /// Gets or sets the name of the surface used as the base for calculating differences in the grid.
        /// </summary>
        public string Base
        {
            get { return _base; }
            set { SetProperty(ref _base, value, nameof(Base)); OnPropertyChanged(nameof(Base)); }
        }

        /// <summary>
        /// Gets or sets the name of the surface used for comparison in the grid calculation.
        /// </summary>
        public string Compariso
        {
            get { return _comparison; }
            set { SetProperty(ref _comparison, value, nameof(Compariso)); OnPropertyChanged(nameof(Compariso)); }
        }

        /// <summary>
        /// Gets or sets the name of the Annotation Grid.
        /// </summary>
        public string GridAnnotation
        {
            get { return _gridAnnotation; }
            set { SetProperty(ref _gridAnnotation, value, nameof(GridAnnotation)); OnPropertyChanged(nameof(GridAnnotation)); }
        }

        /// <summary>
        /// Determines whether a summary table of calculated volumes (Cut and Fill) is drawn in the drawing.
        /// </summary>
        public bool IsDrowPointsTable
        {
            get { return _isDrowPointsTable; }
            set { SetProperty(ref _isDrowPointsTable, value, nameof(IsDrowPointsTable)); OnPropertyChanged(nameof(IsDrowPointsTable)); }
        }

        /// <summary>
        /// Determines whether a detailed table of volumes for each grid cell is drawn in the drawing.
        /// </summary>
        public bool IsDrowGridTable
        {
            get { return _isDrowGridTable; }
            set { SetProperty(ref _isDrowGridTable, value, nameof(IsDrowGridTable)); OnPropertyChanged(nameof(IsDrowGridTable)); }
        }

        /// <summary>
        /// Determines whether the name of the TIN volume surface should be automatically used as a prefix for all new layer names.
        /// </summary>
        public bool IsUseTINVolumeNameAsLayersPrefix
        {
            get { return _isUseTINVolumeNameAsLayersPrefix; }
            set { SetProperty(ref _isUseTINVolumeNameAsLayersPrefix, value, nameof(IsUseTINVolumeNameAsLayersPrefix)); OnPropertyChanged(nameof(IsUseTINVolumeNameAsLayersPrefix)); }
        }

        /// <summary>
        /// Specifies whether the option to explicitly select a grid orientation angle is enabled.
        /// </summary>
        private bool _isIsNecessarilySelectAngle = true;
        /// <summary>
        /// This is the only flag that starts as true from its initializer, so a plain new instance
        /// and GetDefaults both enable it. It is not excluded from JSON, so a saved false replaces
        /// the initializer value on load.
        /// </summary>
        public bool IsNecessarilySelectAngle
        {
            get { return _isIsNecessarilySelectAngle; }
            set { SetProperty(ref _isIsNecessarilySelectAngle, value, nameof(IsNecessarilySelectAngle)); OnPropertyChanged(nameof(IsNecessarilySelectAngle)); }
        }

        /// <summary>
        /// Determines whether the process should automatically search for and erase all grid cells and tables
        /// from previous runs on the layers that are about to be drawn.
        /// </summary>
        public bool IsErasePreviousReportObjects
        {
            get { return _isErasePreviousReportObjects; }
            set { SetProperty(ref _isErasePreviousReportObjects, value, nameof(IsErasePreviousReportObjects)); OnPropertyChanged(nameof(IsErasePreviousReportObjects)); }
        }

        /// <summary>
        /// Determines whether the view should offer the option of storing a copy of the report in Excel.
        /// </summary>
        public bool PathToExcelReport
        {
            get { return _pathToExcelReport; }
            set { SetProperty(ref _pathToExcelReport, value, nameof(PathToExcelReport)); OnPropertyChanged(nameof(PathToExcelReport)); }
        }

        /// <summary>
        ///  Chooses in what Excel file format to save the report.
        /// </summary>
        public bool IsExcelFormat
        {
            get { return _isExcelFormat; }
            set { SetProperty(ref _isExcelFormat, value, nameof(IsExcelFormat)); OnPropertyChanged(nameof(IsExcelFormat)); }
        }

        /// <summary>
        /// Determines whether Report file should be opened after a report is created.
        /// </summary>
        public bool IsOpenReportDirectory
        {
            get { return _isOpenReportDirectory; }
            set { SetProperty(ref _isOpenReportDirectory, value, nameof(IsOpenReportDirectory)); OnPropertyChanged(nameof(IsOpenReportDirectory)); }
        }

        #endregion

        #region Grid Modul

        /// <summary>
        /// Custom lower left corner coordinate X
        /// </summary>
        public double LowerLeftPointX
        {
            get { return _lowerLeftPointX; }
            set { SetProperty(ref _lowerLeftPointX, value, nameof(LowerLeftPointX)); OnPropertyChanged(nameof(LowerLeftPointX)); }
        }

        /// <summary>
        /// Custom lower left corner coordinate Y
        /// </summary>
        public double LowerLeftPointY
        {
            get { return _lowerLeftPointY; }
            set { SetProperty(ref _lowerLeftPointY, value, nameof(LowerLeftPointY)); OnPropertyChanged(nameof(LowerLeftPointY)); }
        }

        /// <summary>
        /// Custom upper right corner coordinate X
        /// </summary>
        public double UpperRightPointX
        {
            get { return _upperRightPointX; }
            set { SetProperty(ref _upperRightPointX, value, nameof(UpperRightPointX)); OnPropertyChanged(nameof(UpperRightPointX)); }
        }

        /// <summary>
        /// Custom upper right corner coordinate Y
        /// </summary>
        public double UpperRightPointY
        {
            get { return _upperRightPointY; }
            set { SetProperty(ref _upperRightPointY, value, nameof(UpperRightPointY)); OnPropertyChanged(nameof(UpperRightPointY)); }
        }

        /// <summary>
        /// Custom additional point coordinate X
        /// </summary>
        public double AdditionalPointX
        {
            get { return _additionalPointX; }
            set { SetProperty(ref _additionalPointX, value, nameof(AdditionalPointX)); OnPropertyChanged(nameof(AdditionalPointX)); }
        }

        /// <summary>
        /// Custom additional point coordinate Y
        /// </summary>
        public double AdditionalPointY
        {
            get { return _additionalPointY; }
            set { SetProperty(ref _additionalPointY, value, nameof(AdditionalPointY)); OnPropertyChanged(nameof(AdditionalPointY)); }
        }

        /// <summary>
        /// The X-coordinate of the grid's base point.
        /// </summary>
        [JsonIgnore]
        public double Grid_Base_Point_X
        {
            get { return _gridBasePointX; }
            set { SetProperty(ref _gridBasePointX, value, nameof(Grid_Base_Point_X)); OnPropertyChanged(nameof(Grid_Base_Point_X)); }
        }

        /// <summary>
        /// The Y-coordinate of the grid's base point.
        /// </summary>
        [JsonIgnore]
        public double Grid_Base_Point_Y
        {
            get { return _gridBasePointY; }
            set { SetProperty(ref _gridBasePointY, value, nameof(Grid_Base_Point_Y)); OnPropertyChanged(nameof(Grid_Base_Point_Y)); }
        }

        /// <summary>
        /// The rotation angle of the grid.
        /// </summary>
        [JsonIgnore]
        public double Angle
        {
            get { return _angle; }
            set { SetProperty(ref _angle, value, nameof(Angle)); OnPropertyChanged(nameof(Angle)); }
        }

        /// <summary>
        /// The width of a single grid cell on the base X-axis, in project units.
        /// </summary>
        public double StepX
        {
            get { return _stepX; }
            set { SetProperty(ref _stepX, value, nameof(StepX)); OnPropertyChanged(nameof(StepX)); }
        }

        /// <summary>
        /// The height of a single grid cell on the base Y-axis, in project units.
        /// </summary>
        public double StepY
        {
            get { return _stepY; }
            set { SetProperty(ref _stepY, value, nameof(StepY)); OnPropertyChanged(nameof(StepY)); }
        }

        /// <summary>
        /// If True, the module will calculate the difference between the TIN volume Base and Comparison surfaces.
        /// </summary>
        public bool IsBracketsDifference
        {
            get { return _calculateDifferences; }
            set { SetProperty(ref _calculateDifferences, value, nameof(IsBracketsDifference)); OnPropertyChanged(nameof(IsBracketsDifference)); }
        }

        /// <summary>
        /// If True, the module will calculate the comparison volume between TIN volume surface and existing shapes.
        /// </summary>
        public bool IsBracketsExisting
        {
            get { return _includeExistingShapes; }
            set { SetProperty(ref _includeExistingShapes, value, nameof(IsBracketsExisting)); OnPropertyChanged(nameof(IsBracketsExisting)); }
        }

        /// <summary>
        /// If True, the module will calculate the comparison volume between TIN volume surface and design shapes.
        /// </summary>
        public bool IsBracketsDesign
        {
            get { return _includeDesignShapes; }
            set { SetProperty(ref _includeDesignShapes, value, nameof(IsBracketsDesign)); OnPropertyChanged(nameof(IsBracketsDesign)); }
        }

        /// <summary>
        /// Gets or sets the name of the user-selected TIN volume surface.
        /// </summary>
        public string SelectedTINVolume
        {
            get { return _selectedTINVolume; }
            set { SetProperty(ref _selectedTINVolume, value, nameof(SelectedTINVolume)); OnPropertyChanged(nameof(SelectedTINVolume)); }
        }

        /// <summary>
        /// Gets or sets the name of the user-selected surface used to generate volume statistics.
        /// </summary>
        public string SurfaceStaticsticSelected
        {
            get { return _surfaceStaticsticSelected; }
            set { SetProperty(ref _surfaceStaticsticSelected, value, nameof(SurfaceStaticsticSelected)); OnPropertyChanged(nameof(SurfaceStaticsticSelected)); }
        }
        #endregion


        /// <summary>
        /// Provides a set of default system configuration values.
        /// Serves as the primary factory method for initializing new configuration objects.
        /// </summary>
        /// <param name="CompVolGridAnnotColls">Data source providing valid system options (e.g., available surfaces) for validation.</param>
        /// <returns>Initialized instance with predefined defaults.</returns>
        public static CompVolGridAnnotSettingsM GetDefaults(CompVolGridAnnotCollectionsM CompVolGridAnnotColls)
        {
            // Fills only the step sizes and four flags, which gives cells of 20 x 20 project
            // units. Surface names stay null, coordinates and angle stay 0.0, and
            // IsNecessarilySelectAngle keeps true from its initializer.
            return new CompVolGridAnnotSettingsM
            {
                StepX = 20.0,
                StepY = 20.0,
                IsDrowPointsTable = true,
                IsDrowGridTable = true,
                IsUseTINVolumeNameAsLayersPrefix = true,
                IsErasePreviousReportObjects = true
            };
        }
    }

    /// <summary>
    /// Represents the internal operational state for the Volume Grid Analysis tool.
    /// This class acts as a plain data container for the selected surfaces, annotation options
    /// and the calculated parameters required for grid generation.
    /// </summary>
    public class CompVolGridDataM : BaseM
    {
        /// <summary>
        /// These are plain auto-properties with no change notification, even though the class
        /// derives from BaseM. A bound view does not refresh when a value changes here.
        /// </summary>
        public string SurfaceSelected { get; set; }
        /// <summary>
        /// Neither list is created here. SurfaceColl and SurfaceStaticsticColl are null until they
        /// are assigned.
        /// </summary>
        public List<string> SurfaceColl { get; set; }
        public string SurfaceBase { get; set; }
        public string SurfaceCompariso { get; set; }
        public List<string> SurfaceStaticsticColl { get; set; }
        public string SurfaceStaticsticSelected { get; set; }
        public string AnnotationGrid { get; set; }
        public bool AnnotationDrawPointsTable { get; set; }
        public bool AnnotationDrawGridTable { get; set; }
        public bool AnnotationUseTinPref { get; set; }
        public bool AnnotationErasePrev { get; set; }

        /// <summary>
        /// Not marked JsonIgnore, unlike Grid_Base_Point_X/Y in the settings class, so these values
        /// serialize with the object.
        /// </summary>
        public double GridBasePointX { get; set; }
        public double GridBasePointY { get; set; }

        //Choose With Mouse Second
        public double GridBaseSecondPointX { get; set; }
        public double GridBaseSecondPointY { get; set; }

        public double GridAngle { get; set; }
        public double GridStepX { get; set; }
        public double GridStepY { get; set; }

        public bool BracketsDesign { get; set; }
        public bool BracketsExisting { get; set; }
        public bool BracketsDifference { get; set; }
    }
}
