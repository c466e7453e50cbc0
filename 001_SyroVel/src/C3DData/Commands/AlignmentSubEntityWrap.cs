/*
 * Turns one alignment sub-entity into a single horizontal table row and appends it to the shared
 * HTM. The row's element number and start chainage come from running counters on HTM, and this
 * code also advances them. For that reason, sub-entities must be plotted in their order along the
 * alignment for the chainages to join up. The sub-entity type then picks the element type, the
 * point type and a formatted specification before the row is added.
 */
using Autodesk.Civil.DatabaseServices;
using static SyroVel.C3DData.Commands.PlotLine;
using SyroVel.Utils;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class AlignmentSubEntityWrap
    {
        private AlignmentSubEntity _subEntity;
        private HTM _parent;

        public AlignmentSubEntityWrap(AlignmentSubEntity alignmentSubEntity, HTM parent)
        {
            _subEntity = alignmentSubEntity;
            _parent = parent;

            Init();
        }

        private void Init()
        {
        }

        public void PlotHTable()
        {
            PlotHLine plotLine = new PlotHLine(PLOT_LINE_TYPE.HOR_MIXED);
            // Post-increment: the row takes the current number and the shared counter moves on, so
            // the first element of an alignment gets 1.
            plotLine.Element = _parent.PrevHElementIndex++;
            plotLine.Length = Numbers.Round(_subEntity.Length, 3);
            // The row shows the chainage before this element, and the running total then grows by
            // the rounded length. For example, a total of 100 and a length of 50 give this row 100
            // and the next sub-entity 150.
            plotLine.Chainage = Numbers.Round(_parent.PrevHChainage, 3);
            _parent.PrevHChainage = Numbers.Round(_parent.PrevHChainage + plotLine.Length.Value, 3);
            plotLine.X = Numbers.Round(_subEntity.StartPoint.X, 3);
            plotLine.Y = Numbers.Round(_subEntity.StartPoint.Y, 3);

            // Types other than these three hit the default and add no row, even though the element
            // number and chainage have already advanced.
            switch (_subEntity.SubEntityType)
            {
                case AlignmentSubEntityType.Arc:
                    ToPlot_Arc(plotLine);
                    break;
                case AlignmentSubEntityType.Line:
                    ToPlot_TLine(plotLine);
                    break;
                case AlignmentSubEntityType.Spiral:
                    ToPlot_Spiral(plotLine);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Uses exact runtime type checks, so only these three concrete types get text and anything
        /// else returns an empty string. Each branch fills a resource format string with rounded
        /// values; the line direction is converted from radians to degrees first.
        /// </summary>
        private string GetSpecification()
        {
            string data = string.Empty;
            if (_subEntity.GetType() == typeof(AlignmentSubEntityArc))
            {
                var arc = (AlignmentSubEntityArc)_subEntity;
                data = string.Format(Resources.ArcData, Numbers.Round(arc.CenterPoint.X, 3), Numbers.Round(arc.CenterPoint.Y, 3), Numbers.Round(arc.Radius, 3));
            }
            else if (_subEntity.GetType() == typeof(AlignmentSubEntityLine))
            {
                var line = (AlignmentSubEntityLine)_subEntity;
                data = string.Format(Resources.LineData, Numbers.Round(ConvertHelper.ConvertRadiansToDegrees(line.Direction), 3));
            }
            else if (_subEntity.GetType() == typeof(AlignmentSubEntitySpiral))
            {
                var spiral = (AlignmentSubEntitySpiral)_subEntity;
                data = string.Format(Resources.SpiralData, Numbers.Round(spiral.A, 3));
            }
            return data;
        }

        /// <summary>
        /// Sets the element and point type and the specification before the row is appended, so the
        /// row is complete when HTM receives it.
        /// </summary>
        private void ToPlot_Arc(PlotHLine plotLine)
        {
            plotLine.TypeOfElement = TYPE_OF_ELEMENT.R;
            plotLine.Specification = GetSpecification();
            plotLine.TypeOfPoint = TYPE_OF_POINT.SC;
            _parent.AddHPlotLine(plotLine);
        }
        private void ToPlot_TLine(PlotHLine plotLine)
        {
            plotLine.TypeOfElement = TYPE_OF_ELEMENT.TL;
            plotLine.Specification = GetSpecification();
            plotLine.TypeOfPoint = TYPE_OF_POINT.TS;
            _parent.AddHPlotLine(plotLine);
        }
        private void ToPlot_Spiral(PlotHLine plotLine)
        {
            plotLine.TypeOfElement = TYPE_OF_ELEMENT.TL;
            plotLine.Specification = GetSpecification();
            plotLine.TypeOfPoint = TYPE_OF_POINT.ST;
            _parent.AddHPlotLine(plotLine);
        }
    }
}
