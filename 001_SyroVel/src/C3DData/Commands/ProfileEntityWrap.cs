/*
 * Wraps one profile entity and turns it into a single vertical-table row. PlotVTable reads and
 * advances the running element index and chainage kept on the shared HTM object. Wrappers must
 * therefore be plotted in profile order for the numbering and chainages to line up. The entity
 * type then selects the element kind, the point kind and a specification text built by
 * GetSpecificationString.
 */
using Autodesk.Civil.DatabaseServices;
using SyroVel.Utils;

namespace SyroVel.C3DData.Commands {
    public class ProfileEntityWrap{
        private HTM htmJunct;
        private ProfileEntity profileEntity;
        public ProfileEntityWrap(ProfileEntity profileEntity, HTM parent) {
            this.profileEntity = profileEntity;
            htmJunct = parent;
        }
        /// <summary>
        /// The type is matched exactly with GetType, so only these four classes get text, and any
        /// other entity, including a subclass, yields an empty string. Grade is multiplied by 100,
        /// so a grade of 0.025 is written as G(2.5).
        /// </summary>
        private string GetSpecificationString() {
            string specification = string.Empty;
            if (profileEntity.GetType() == typeof(ProfileTangent)) {
                double gradient = (profileEntity as ProfileTangent).Grade * 100;
                specification = $"G({Numbers.Round(gradient, 3)})";
            } else if (profileEntity.GetType() == typeof(ProfileCircular)) {
                ProfileCircular profC = profileEntity as ProfileCircular;
                specification = $"R({Numbers.Round(profC.Radius, 3)}) K({Numbers.Round(profC.K, 3)}) M({Numbers.Round(profC.M, 3)})";
            } else if (profileEntity.GetType() == typeof(ProfileParabolaSymmetric)) {
                ProfileParabolaSymmetric profPS = profileEntity as ProfileParabolaSymmetric;
                specification = $"L({Numbers.Round(profPS.Length, 3)}) E({Numbers.Round(profPS.HighLowPointElevation, 3)}) R({Numbers.Round(profPS.Radius, 3)})";
            } else if (profileEntity.GetType() == typeof(ProfileParabolaAsymmetric)) {
                ProfileParabolaAsymmetric profPA = profileEntity as ProfileParabolaAsymmetric;
                // For an asymmetric parabola, the R field holds AsymmetricLength1 rounded to 3
                // decimals.
                specification = $"L({Numbers.Round(profPA.Length, 3)}) E({Numbers.Round(profPA.HighLowPointElevation, 3)}) R({Numbers.Round(profPA.AsymmetricLength1, 3)})";
            }
            return specification;
        }
        public void PlotVTable() {
            PlotVLine vLine0 = new PlotVLine(PLOT_LINE_TYPE.VER_MIXED);
            // Post-increment: the row takes the current index and the counter then moves on, so
            // after AlignmentProfileWrap resets it to 1, the first row is element 1.
            vLine0.Element = htmJunct.PrevVElementIndex++;
            vLine0.Length = Numbers.Round(profileEntity.Length, 3);
            // The row's chainage is the running total before this entity, and the total then grows
            // by the rounded length. For example, starting from 0 with lengths 120.5 and 80.25,
            // the rows get chainages 0 and 120.5, and the total ends at 200.75.
            vLine0.Chainage = Numbers.Round((double)htmJunct.PrevVChainage, 3);
            htmJunct.PrevVChainage = Numbers.Round(htmJunct.PrevVChainage + vLine0.Length.Value, 3);
            // Z is the entity's start elevation, matching the row's chainage at the start of the
            // element.
            vLine0.Z = Numbers.Round(profileEntity.StartElevation, 3);
            // Entity kinds without a case here get no element type, specification or point type,
            // but the row is still added.
            switch (profileEntity.EntityType) {
                case ProfileEntityType.Tangent:
                    SetVLineForTangent( vLine0 );
                    break;
                case ProfileEntityType.Circular:
                    SetVLineForCircular( vLine0 );
                    break;
                case ProfileEntityType.ParabolaSymmetric:
                    SetVLineForParabSymm( vLine0 );
                    break;
                case ProfileEntityType.ParabolaAsymmetric:
                    SetVLineForParabAsym( vLine0 );
                    break;
            }
            htmJunct.AddVPlotLine( vLine0 );
        }
        private void SetVLineForTangent(PlotVLine vLine) {
            vLine.TypeOfElement = TYPE_OF_ELEMENT.SLOPE;
            vLine.Specification = GetSpecificationString();
            vLine.TypeOfPoint = TYPE_OF_POINT.PVT;
        }
        private void SetVLineForCircular(PlotVLine vLine) {
            vLine.TypeOfElement = TYPE_OF_ELEMENT.ARC;
            vLine.Specification = GetSpecificationString();
            vLine.TypeOfPoint = TYPE_OF_POINT.PVA;
        }
        private void SetVLineForParabSymm(PlotVLine vLine) {
            vLine.TypeOfElement = TYPE_OF_ELEMENT.PARABOLE;
            vLine.Specification = GetSpecificationString();
            vLine.TypeOfPoint = TYPE_OF_POINT.PVC;
        }
        private void SetVLineForParabAsym(PlotVLine vLine) {
            vLine.TypeOfElement = TYPE_OF_ELEMENT.PARABOLE;
            vLine.Specification = GetSpecificationString();
            vLine.TypeOfPoint = TYPE_OF_POINT.PVC;
        }
    }
}
