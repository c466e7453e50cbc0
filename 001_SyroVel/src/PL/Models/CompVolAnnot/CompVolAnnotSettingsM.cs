using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;

using System;
using System.Linq;

namespace SyroVel.PL.Models.CompVolAnnot
{
    /// <summary>
    /// Encapsulates the persistent user configuration and analytical parameters for Volume Surface Comparison.
    ///
    /// This class defines the logic for comparing a primary surface (TIN Volume) against a reference surface.
    /// It stores selection paths for surfaces, visualization settings (sampling densities),
    /// and geometric display parameters for the components generated during the analysis (Triangles and Points).
    /// </summary>
    public class CompVolAnnotSettingsM : BaseM
    {
        /// <summary>
        /// Gets or sets the Selected TIN volume surface used as the source of volume for comparison.
        /// </summary>
        SurfaceM _selectedTINVolume;
        /// <summary>
        /// Holds the SurfaceM object itself, unlike Base and Compariso, which are names. It has to
        /// be an item of TINVolumeColl for a list selection to show it.
        /// </summary>
        public SurfaceM SelectedTINVolume
        {
            get { return _selectedTINVolume; }
            set { SetProperty(ref _selectedTINVolume, value, nameof(SelectedTINVolume)); OnPropertyChanged(nameof(SelectedTINVolume)); }
        }

        /// <summary>
        /// Gets or sets the base surface for volume calculations.
        /// </summary>
        /// <value>
        /// The name or path of the base <see cref="SurfaceM"/>.
        /// </value>
        string _base;
        public string Base
        {
            get { return _base; }
            set { SetProperty(ref _base, value, nameof(Base)); OnPropertyChanged(nameof(Base)); }
        }

        /// <summary>
        /// Gets or sets the comparison surface for volume calculations.
        /// </summary>
        /// <value>
        /// The name or path of the comparison <see cref="SurfaceM"/>.
        /// </value>
        string _comparison;
        public string Compariso
        {
            get { return _comparison; }
            set { SetProperty(ref _comparison, value, nameof(Compariso)); OnPropertyChanged(nameof(Compariso)); }
        }

        /// <summary>
        /// Gets or sets the statistical data associated with the volume comparison surfaces.
        /// </summary>
        /// <value>
        /// A string containing statistical metrics for the <see cref="SurfaceM"/>.
        /// </value>
        string _staticstic;
        public string Staticstic
        {
            get { return _staticstic; }
            set { SetProperty(ref _staticstic, value, nameof(Staticstic)); OnPropertyChanged(nameof(Staticstic)); }
        }

        /// <summary>
        /// Gets or sets the name of the layer that will store the triangles resulting from the volume surface.
        /// </summary>
        /// <value>
        /// The name of the triangles layer.
        /// </value>
        string _prisms;
        /// <summary>
        /// The backing field is named _prisms. The JSON key is TrianglesLayer, and the default
        /// layer name ends in Prisms.
        /// </summary>
        public string TrianglesLayer
        {
            get { return _prisms; }
            set { SetProperty(ref _prisms, value, nameof(TrianglesLayer)); OnPropertyChanged(nameof(TrianglesLayer)); }
        }

        /// <summary>
        /// Gets or sets the name of the layer that will store the points resulting from the volume surface.
        /// </summary>
        /// <value>
        /// The name of the points layer.
        /// </value>
        string _points;
        public string PointsLayer
        {
            get { return _points; }
            set { SetProperty(ref _points, value, nameof(PointsLayer)); OnPropertyChanged(nameof(PointsLayer)); }
        }

        /// <summary>
        /// Gets or sets whether the TIN volume surface name should be used as a prefix for all new layer names.
        /// </summary>
        /// <value>
        /// If <c>true</c>, the name of the selected TIN volume surface will be prepended to the layer names for triangles and points;
        /// otherwise, the layer names will be used exactly as defined.
        /// </value>
        bool _isUseTINVolumeNameAsLayersPrefix;
        /// <summary>
        /// When true, the triangle and point layer names are combined with the selected surface
        /// name, so each surface gets its own layers. Erasing previous report objects then affects
        /// only that surface's layers.
        /// </summary>
        public bool IsUseTINVolumeNameAsLayersPrefix
        {
            get { return _isUseTINVolumeNameAsLayersPrefix; }
            set { SetProperty(ref _isUseTINVolumeNameAsLayersPrefix, value, nameof(IsUseTINVolumeNameAsLayersPrefix)); OnPropertyChanged(nameof(IsUseTINVolumeNameAsLayersPrefix)); }
        }

        /// <summary>
        /// Gets or sets whether reporting elements from the previous calculation results should be removed.
        /// </summary>
        /// <value>
        /// If <c>true</c>, all objects from the previous run's report will be deleted before generating the new report.
        /// </value>
        bool _isErasePreviousReportObjects;
        public bool IsErasePreviousReportObjects
        {
            get { return _isErasePreviousReportObjects; }
            set { SetProperty(ref _isErasePreviousReportObjects, value, nameof(IsErasePreviousReportObjects)); OnPropertyChanged(nameof(IsErasePreviousReportObjects)); }
        }

        /// <summary>
        /// Gets or sets whether to import and visualize the model triangles as lines and fill them with solid color.
        /// </summary>
        /// <value>
        /// If <c>true</c>, 3D lines representing the triangles of the TIN model will be imported to the drawing.
        /// </value>
        bool _isImportTrianglesToDrawing;
        public bool IsImportTrianglesToDrawing
        {
            get { return _isImportTrianglesToDrawing; }
            set { SetProperty(ref _isImportTrianglesToDrawing, value, nameof(IsImportTrianglesToDrawing)); OnPropertyChanged(nameof(IsImportTrianglesToDrawing)); }
        }

        /// <summary>
        /// Gets or sets whether to add numerical labels or markers for each point of the TIN surface model.
        /// </summary>
        /// <value>
        /// If <c>true</c>, a label containing the number or value for each point will be placed at every X and Y location of the TIN model.
        /// </value>
        bool _isLabelTINPoints;
        public bool IsLabelTINPoints
        {
            get { return _isLabelTINPoints; }
            set { SetProperty(ref _isLabelTINPoints, value, nameof(IsLabelTINPoints)); OnPropertyChanged(nameof(IsLabelTINPoints)); }
        }

        /// <summary>
        /// Gets or sets the sampling frequency for triangles when working with thousands of elements and facets.
        /// </summary>
        /// <value>
        /// A value of <c>3.0</c> indicates that every third triangle will be used for calculations and visualizations.
        /// </value>
        double _tINTriangle;
        /// <summary>
        /// Stored as a double, although it acts as a step count. The default is 3.0, and nothing
        /// here checks for 0 or fractional values.
        /// </summary>
        public double Triangle
        {
            get { return _tINTriangle; }
            set { SetProperty(ref _tINTriangle, value, nameof(Triangle)); OnPropertyChanged(nameof(Triangle)); }
        }

        /// <summary>
        /// Gets or sets the sampling frequency for points when working with thousands of measured locations.
        /// </summary>
        /// <value>
        /// The step value used when iterating through the point cloud to reduce processing load.
        /// </value>
        double _pointNumber;
        /// <summary>
        /// The default is 2.0, so every second point is used. There is no range check here.
        /// </summary>
        public double PointNumber
        {
            get { return _pointNumber; }
            set { SetProperty(ref _pointNumber, value, nameof(PointNumber)); OnPropertyChanged(nameof(PointNumber)); }
        }

        /// <summary>
        /// Provides a set of default system configuration values.
        /// Serves as the primary factory method for initializing new configuration objects.
        /// </summary>
        /// <param name="CompVolAnnotColls">Data source providing valid system options (e.g., available surfaces) for validation.</param>
        /// <returns>Initialized instance with predefined defaults.</returns>
        public static CompVolAnnotSettingsM GetDefaults(CompVolAnnotCollectionsM CompVolAnnotColls)
        {
            // Throws if TINVolumeColl is null. An empty collection gives a null SelectedTINVolume.
            // Base, Compariso and Staticstic stay null, and the import and label flags stay false.
            return new CompVolAnnotSettingsM
            {
                SelectedTINVolume = CompVolAnnotColls.TINVolumeColl.FirstOrDefault(),
                TrianglesLayer = "Civil3D_TIN_Comparison_TIN_Volumes_Prisms",
                PointsLayer = "Civil3D_TIN_Comparison_TIN_Volumes_Points",
                IsUseTINVolumeNameAsLayersPrefix = true,
                IsErasePreviousReportObjects = true,
                Triangle = 3.0,
                PointNumber = 2.0
            };
        }
    }
}
