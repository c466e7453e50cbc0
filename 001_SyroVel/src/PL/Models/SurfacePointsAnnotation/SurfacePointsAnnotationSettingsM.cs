/*
 * Holds the options for annotating surface points: design and existing surfaces, the annotation
 * layer, prefix and erase flags, an alignment with its on/off switch, an angle and three bracket
 * flags. GetDefaults builds a starting set from the collections model. Where that model's surface
 * or alignment list is null, it first fills the list in with a one-item list holding a blank
 * model.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.SurfacePointsAnnotation
{
    public class SurfacePointsAnnotationSettingsM : BaseM
    {
        private SurfacePointsAnnotationM designSurface;
        public SurfacePointsAnnotationM DesignSurface
        {
            get => designSurface;
            set
            {
                SetProperty(ref designSurface, value);
                OnPropertyChanged(nameof(DesignSurface));
            }
        }
        private SurfacePointsAnnotationM existingSurface;
        public SurfacePointsAnnotationM ExistingSurface
        {
            get => existingSurface;
            set
            {
                SetProperty(ref existingSurface, value);
                OnPropertyChanged(nameof(ExistingSurface));
            }
        }
        private string pointsAnnotationLayer;
        public string PointsAnnotationLayer
        {
            get => pointsAnnotationLayer;
            set
            {
                SetProperty(ref pointsAnnotationLayer, value);
                OnPropertyChanged(nameof(PointsAnnotationLayer));
            }
        }
        private bool isUseTopSurfaceNameAsLayersPrefix;
        public bool IsUseTopSurfaceNameAsLayersPrefix
        {
            get => isUseTopSurfaceNameAsLayersPrefix;
            set
            {
                SetProperty(ref isUseTopSurfaceNameAsLayersPrefix, value);
                OnPropertyChanged(nameof(IsUseTopSurfaceNameAsLayersPrefix));
            }
        }
        private bool isErasePreviousReportObjects;
        public bool IsErasePreviousReportObjects
        {
            get => isErasePreviousReportObjects;
            set
            {
                SetProperty(ref isErasePreviousReportObjects, value);
                OnPropertyChanged(nameof(IsErasePreviousReportObjects));
            }
        }


        private bool isUseAlignment;
        public bool IsUseAlignment
        {
            get => isUseAlignment;
            set
            {
                SetProperty(ref isUseAlignment, value);
                OnPropertyChanged(nameof(IsUseAlignment));
            }
        }


        /// <summary>
        /// Stored as a double. GetDefaults sets it to 90.
        /// </summary>
        private double selectedAnnotationAngle;
        public double SelectedAnnotationAngle
        {
            get => selectedAnnotationAngle;
            set
            {
                SetProperty(ref selectedAnnotationAngle, value);
                OnPropertyChanged(nameof(SelectedAnnotationAngle));
            }
        }


        private AlignmentM selectedAlignment;

        public AlignmentM SelectedAlignment
        {
            get => selectedAlignment;
            set
            {
                SetProperty(ref selectedAlignment, value);
                OnPropertyChanged(nameof(SelectedAlignment));
            }
        }


        private bool isBracketsDifference;
        public bool IsBracketsDifference
        {
            get => isBracketsDifference;
            set
            {
                SetProperty(ref isBracketsDifference, value);
                OnPropertyChanged(nameof(IsBracketsDifference));
            }
        }
        private bool isBracketsExisting;
        public bool IsBracketsExisting
        {
            get => isBracketsExisting;
            set
            {
                SetProperty(ref isBracketsExisting, value);
                OnPropertyChanged(nameof(IsBracketsExisting));
            }
        }
        private bool isBracketsDesign;
        public bool IsBracketsDesign
        {
            get => isBracketsDesign;
            set
            {
                SetProperty(ref isBracketsDesign, value);
                OnPropertyChanged(nameof(IsBracketsDesign));
            }
        }
        /// <summary>
        /// Starts with the layer SurfacePointsAnnotation(C3DILT), with prefix and erase switched
        /// on, angle 90 and every bracket flag off. Design and existing surfaces both take the
        /// first entry of the same SurfaceColl, so they start out equal.
        /// </summary>
        public static SurfacePointsAnnotationSettingsM GetDefaults(SurfacePointsAnnotationCollectionsM surfacePointsAnnotationColls)
        {
            var surfacePointsAnnotationSettings = new SurfacePointsAnnotationSettingsM()
            {
                PointsAnnotationLayer = "SurfacePointsAnnotation(C3DILT)",
                IsUseTopSurfaceNameAsLayersPrefix = true,
                IsErasePreviousReportObjects = true,
                SelectedAnnotationAngle = Convert.ToDouble("90"),
                IsBracketsDifference = false,
                IsBracketsExisting = false,
                IsBracketsDesign = false
            };

            // Only null is replaced, and the replacement is assigned on the caller's collections
            // object. An empty list passes through unchanged, and FirstOrDefault then gives null.
            if (surfacePointsAnnotationColls.SurfaceColl == null)
                surfacePointsAnnotationColls.SurfaceColl = new ObservableCollection<SurfacePointsAnnotationM>() { new SurfacePointsAnnotationM() };
            surfacePointsAnnotationSettings.DesignSurface = surfacePointsAnnotationColls.SurfaceColl.FirstOrDefault();

            if (surfacePointsAnnotationColls.SurfaceColl == null)
                surfacePointsAnnotationColls.SurfaceColl = new ObservableCollection<SurfacePointsAnnotationM>() { new SurfacePointsAnnotationM() };
            surfacePointsAnnotationSettings.ExistingSurface = surfacePointsAnnotationColls.SurfaceColl.FirstOrDefault();

            // Same handling for alignments: a null list becomes a one-item list holding a blank
            // AlignmentM on the passed object.
            if (surfacePointsAnnotationColls.AlignmentColl == null)
                surfacePointsAnnotationColls.AlignmentColl = new ObservableCollection<AlignmentM>() { new AlignmentM() };
            surfacePointsAnnotationSettings.SelectedAlignment = surfacePointsAnnotationColls.AlignmentColl.FirstOrDefault();

            // Set after the alignment is chosen, so the alignment option starts off even though
            // SelectedAlignment is filled.
            surfacePointsAnnotationSettings.IsUseAlignment = false;

            return surfacePointsAnnotationSettings;
        }
    }
}
