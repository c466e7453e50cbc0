/*
 * Gathers horizontal and vertical table rows from every alignment with non-zero length and writes
 * them to an Excel workbook, with one worksheet per table. The alignment wraps call back into
 * AddHPlotLine and AddVPlotLine and read and update the public counters, so an instance is shared
 * mutable state for one plotting run. PlotTables fixes the order: horizontal rows, begin-point
 * marking, vertical rows, vertical marking, and then the file. The row lists keep output order,
 * and a name row opens each alignment or profile block.
 */
using SyroVel.Utils;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using static SyroVel.C3DData.Commands.PlotLine;
using Autodesk.Civil.DatabaseServices;

namespace SyroVel.C3DData.Commands
{
    public class HTM
    {
        private List<Alignment> _alignments;
        private List<AlignmentWrap> _alignmentWraps;

        /// <summary>
        /// Rows in output order; AddHorTable and AddVerTable lay out the sheets strictly in this
        /// order.
        /// </summary>
        private List<PlotHLine> _hPlotLines;
        private List<PlotVLine> _vPlotLines;
        /// <summary>
        /// Running chainage and element number of the horizontal table. They are advanced per
        /// sub-entity and reset by AlignmentWrap after each alignment.
        /// </summary>
        public double PrevHChainage = 0;
        public double PrevVChainage = 0;
        public int PrevHElementIndex = 1;
        public int PrevVElementIndex = 1;

        public HTM(List<Alignment> alignments)
        {
            _alignments = alignments;  
            _hPlotLines = new List<PlotHLine>();
            _vPlotLines = new List<PlotVLine>();

            InitAlignmentWraps();
        }

        private void InitAlignmentWraps()
        {
            _alignmentWraps = new List<AlignmentWrap>();
            foreach (var alignment in _alignments)
            {
                // Zero-length alignments get no wrap and so add no rows at all.
                if (alignment.Length != 0)
                {
                    _alignmentWraps.Add(new AlignmentWrap(alignment, this));
                }
            }
        }

        public void PlotTables(string fullName)
        {
            try
            {
                // Each stage is wrapped separately so the rethrown message shows, by its resource
                // error text, which stage failed. Marking must follow plotting because it edits
                // rows that plotting created.
                PlotHTables();
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.Error(31) + ex.Message);
            }

            try
            {
                MarkHBeginPoints();
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.Error(32) + ex.Message);
            }
            try
            {
                PlotVTables();
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.Error(33) + ex.Message);
            }
            try
            {
                MarkVBeginPoints();
            }
            catch (Exception ex)
            {
                // Uses the same error text as the vertical plotting step above.
                throw new Exception(Resources.Error(33) + ex.Message);
            }

            // FileMode.Create creates or truncates the file, so the package starts from an empty
            // workbook and nothing from an earlier export survives.
            using (var fs = new FileStream(fullName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var package = new ExcelPackage(fs))
                {
                    // Both sheets are filled from the row lists built above, and Save then writes
                    // the package into the open stream before it is closed.
                    AddHorTable(fs, package);
                    AddVerTable(fs, package);

                    package.Save();
                }
                fs.Close();
            }
        }

        private void PlotCTables()
        {
            _alignmentWraps.ForEach(x => x.PlotCTable());
        }

        private void MarkVBeginPoints()
        {
            var index = 0;
            foreach (var plotLine in _vPlotLines)
            {
                if (plotLine.PlotLineType == PLOT_LINE_TYPE.PROFILE_NAME)
                {
                    // Same scheme as MarkHBeginPoints, applied to profile name rows in the
                    // vertical list.
                    _vPlotLines.ElementAt(index + 1).TypeOfPoint = TYPE_OF_POINT.POB;

                }

                index++;
            }
        }
        /// <summary>
        /// Every name row is followed by the first row of its alignment, so that row's point type
        /// is overwritten with POB, replacing whatever type it had (TS, SC, ST, or POE for an
        /// alignment with no entities). A name row is never last, because AlignmentWrap always adds
        /// an end row after it, so ElementAt(index + 1) stays in range.
        /// </summary>
        private void MarkHBeginPoints()
        {
            var index = 0;
            foreach (var plotLine in _hPlotLines)
            {
                if(plotLine.PlotLineType == PLOT_LINE_TYPE.ALIGNMENT_NAME)
                {
                    _hPlotLines.ElementAt(index + 1).TypeOfPoint = TYPE_OF_POINT.POB;
                }  
                index++;
            }
        }
        private void PlotHTables()
        {
            // Alignments are plotted one after another into the same list, relying on each
            // AlignmentWrap to reset the shared counters when it finishes.
            _alignmentWraps.ForEach(x => x.PlotHTable()); 
        }
        private void PlotVTables()
        {
            _alignmentWraps.ForEach(x => x.PlotVTable());
        }

        #region Add TableElements
        /// <summary>
        /// Called by the wraps; rows are never reordered afterwards, so call order is output order.
        /// </summary>
        public void AddHPlotLine(PlotHLine plotLine)
        {
            _hPlotLines.Add(plotLine);
        }

        public void AddVPlotLine(PlotVLine plotLine)
        {
            _vPlotLines.Add(plotLine);
        }

        #endregion
        private DataTable CreateHDataTable()
        {
            DataTable table = new DataTable();

            table.Columns.Add(Resources.HtmColumnElementName, typeof(string));
            table.Columns.Add(Resources.HtmColumnTypeOfElementName, typeof(string));
            table.Columns.Add(Resources.HtmColumnSpecificationName, typeof(string));
            table.Columns.Add(Resources.HtmColumnLength, typeof(string));
            table.Columns.Add(Resources.HtmColumnChainageName, typeof(string));
            table.Columns.Add(Resources.HtmColumnXName, typeof(string));
            table.Columns.Add(Resources.HtmColumnYName, typeof(string));
            table.Columns.Add(Resources.HtmColumnTypeOfPointName, typeof(string));


            int index = 0;
            foreach (var plotLine in _hPlotLines)
            {
                var rw = table.NewRow();

                rw[0] = plotLine.Element.ToString();
                rw[1] = plotLine.TypeOfElement.ToString();
                rw[2] = plotLine.Specification.ToString();
                rw[3] = plotLine.Length.ToString();
                rw[4] = plotLine.Chainage.ToString();
                rw[5] = plotLine.X.ToString();
                rw[6] = plotLine.Y.ToString();
                rw[7] = plotLine.TypeOfPoint.ToString();

                var rwX = table.NewRow();

                rwX[0] = plotLine.Element.ToString();
                rwX[1] = plotLine.TypeOfElement.ToString();
                rwX[2] = plotLine.Specification.ToString();
                rwX[3] = plotLine.Length.ToString();
                rwX[4] = plotLine.Chainage.ToString();
                rwX[5] = plotLine.X.ToString();
                rwX[6] = plotLine.Y.ToString();
                rwX[7] = plotLine.TypeOfPoint.ToString();

                index++;
            }

            return table;
        }
        /// <summary>
        /// Row 1 holds the eight headers and data starts at row 2. Name and empty rows take one
        /// merged row and an end row takes one row. A mixed row takes two: a point line with
        /// chainage, X, Y and point type, then an element line with number, type, specification and
        /// length. An alignment with two elements therefore yields the name at 2, point 3, element
        /// 4, point 5, element 6, end point 7 and the blank at 8.
        /// </summary>
        private void AddHorTable(FileStream stream, ExcelPackage package)
        {
            var horTableName = Resources.ExcelWorkTableHor;
            var workBook = package.Workbook;
            // On a freshly created file no sheet exists yet, so this finds nothing; it keeps
            // Worksheets.Add from failing on a duplicate name.
            DeleteWorksheet(package, horTableName);
            var horTable = workBook.Worksheets.Add(horTableName);
            horTable.Cells[1, 1].Value = Resources.HtmColumnElementName;
            horTable.Cells[1, 2].Value = Resources.HtmColumnTypeOfElementName;
            horTable.Cells[1, 3].Value = Resources.HtmColumnSpecificationName;
            horTable.Cells[1, 4].Value = Resources.HtmColumnLength;
            horTable.Cells[1, 5].Value = Resources.HtmColumnChainageName;
            horTable.Cells[1, 6].Value = Resources.HtmColumnXName;
            horTable.Cells[1, 7].Value = Resources.HtmColumnYName;
            horTable.Cells[1, 8].Value = Resources.HtmColumnTypeOfPointName;
            int rowToPlot = 2;
            foreach (var plotHLine in _hPlotLines)
            {
                switch (plotHLine.PlotLineType)
                {

                    case PLOT_LINE_TYPE.ALIGNMENT_NAME:
                        // Merging all eight columns makes the alignment name one full-width row.
                        using (var range = horTable.Cells[rowToPlot, 1, rowToPlot, 8])
                        {
                            range.Merge = true;
                            range.Value = plotHLine.AlignmentName;
                        }
                        rowToPlot += 1;
                        break;
                    case PLOT_LINE_TYPE.EMPTY:
                        using (var range = horTable.Cells[rowToPlot, 1, rowToPlot, 8])
                        {
                            range.Merge = true;
                            range.Value = string.Empty;
                        }
                        rowToPlot += 1;
                        break;
                    case PLOT_LINE_TYPE.HOR_LAST:
                        horTable.Cells[rowToPlot, 1].Value = "";
                        horTable.Cells[rowToPlot, 2].Value = "";
                        horTable.Cells[rowToPlot, 3].Value = "";
                        horTable.Cells[rowToPlot, 4].Value = "";
                        horTable.Cells[rowToPlot, 5].Value = plotHLine.Chainage.ToString();
                        horTable.Cells[rowToPlot, 6].Value = plotHLine.X.ToString();
                        horTable.Cells[rowToPlot, 7].Value = plotHLine.Y.ToString();
                        horTable.Cells[rowToPlot, 8].Value = plotHLine.TypeOfPoint.ToString();
                        rowToPlot += 1;
                        break;
                    case PLOT_LINE_TYPE.HOR_MIXED:
                        horTable.Cells[rowToPlot, 1].Value = "";
                        horTable.Cells[rowToPlot, 2].Value = "";
                        horTable.Cells[rowToPlot, 3].Value = "";
                        horTable.Cells[rowToPlot, 4].Value = "";
                        horTable.Cells[rowToPlot, 5].Value = plotHLine.Chainage.ToString();
                        horTable.Cells[rowToPlot, 6].Value = plotHLine.X.ToString();
                        horTable.Cells[rowToPlot, 7].Value = plotHLine.Y.ToString();
                        horTable.Cells[rowToPlot, 8].Value = plotHLine.TypeOfPoint.ToString();
                        // The element line is written one row below its start point, so each
                        // element sits between the point rows that bound it.
                        horTable.Cells[rowToPlot + 1, 1].Value = plotHLine.Element.ToString();
                        horTable.Cells[rowToPlot + 1, 2].Value = plotHLine.TypeOfElement.ToString();
                        horTable.Cells[rowToPlot + 1, 3].Value = plotHLine.Specification;
                        horTable.Cells[rowToPlot + 1, 4].Value = plotHLine.Length.ToString();
                        horTable.Cells[rowToPlot + 1, 5].Value = "";
                        horTable.Cells[rowToPlot + 1, 6].Value = "";
                        horTable.Cells[rowToPlot + 1, 7].Value = "";
                        horTable.Cells[rowToPlot + 1, 8].Value = "";
                        // Advances past both lines; row types not listed in the switch write
                        // nothing and do not move the row.
                        rowToPlot += 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same layout as the horizontal sheet, but with seven columns, a single Z column
        /// in place of X and Y, and profile name rows instead of alignment names.
        /// </summary>
        private void AddVerTable(FileStream stream, ExcelPackage package)
        {
            var horTableName = Resources.ExcelWorkTableVertical;

            var workBook = package.Workbook;
            DeleteWorksheet(package, horTableName);
            var horTable = workBook.Worksheets.Add(horTableName);

            horTable.Cells[1, 1].Value = Resources.HtmColumnElementName;
            horTable.Cells[1, 2].Value = Resources.HtmColumnTypeOfElementName;
            horTable.Cells[1, 3].Value = Resources.HtmColumnSpecificationName;
            horTable.Cells[1, 4].Value = Resources.HtmColumnLength;
            horTable.Cells[1, 5].Value = Resources.HtmColumnChainageName;
            horTable.Cells[1, 6].Value = Resources.HtmColumnZName;
            horTable.Cells[1, 7].Value = Resources.HtmColumnTypeOfPointName;

            int rowToPlot = 2;
            foreach (var plotVLine in _vPlotLines)
            {
                switch (plotVLine.PlotLineType)
                {

                    case PLOT_LINE_TYPE.PROFILE_NAME:
                        using (var range = horTable.Cells[rowToPlot, 1, rowToPlot, 7])
                        {
                            range.Merge = true;
                            range.Value = plotVLine.ProfileName;
                        }
                        rowToPlot += 1;
                        break;
                    case PLOT_LINE_TYPE.EMPTY:
                        using (var range = horTable.Cells[rowToPlot, 1, rowToPlot, 7])
                        {
                            range.Merge = true;
                            range.Value = string.Empty;
                        }
                        rowToPlot += 1;
                        break;
                    // The end row carries only chainage, Z and point type, with the element
                    // columns left blank.
                    case PLOT_LINE_TYPE.VER_LAST:
                        horTable.Cells[rowToPlot, 1].Value = "";
                        horTable.Cells[rowToPlot, 2].Value = "";
                        horTable.Cells[rowToPlot, 3].Value = "";
                        horTable.Cells[rowToPlot, 4].Value = "";
                        horTable.Cells[rowToPlot, 5].Value = plotVLine.Chainage.ToString();
                        horTable.Cells[rowToPlot, 6].Value = plotVLine.Z.ToString();
                        horTable.Cells[rowToPlot, 7].Value = plotVLine.TypeOfPoint.ToString();
                        rowToPlot += 1;
                        break;
                    case PLOT_LINE_TYPE.VER_MIXED:
                        horTable.Cells[rowToPlot, 1].Value = "";
                        horTable.Cells[rowToPlot, 2].Value = "";
                        horTable.Cells[rowToPlot, 3].Value = "";
                        horTable.Cells[rowToPlot, 4].Value = "";
                        horTable.Cells[rowToPlot, 5].Value = plotVLine.Chainage.ToString();
                        horTable.Cells[rowToPlot, 6].Value = plotVLine.Z.ToString();
                        horTable.Cells[rowToPlot, 7].Value = plotVLine.TypeOfPoint.ToString();
                        // As in the horizontal sheet, the element line sits one row below its
                        // start point, and the mixed case advances two rows.
                        horTable.Cells[rowToPlot + 1, 1].Value = plotVLine.Element.ToString();
                        horTable.Cells[rowToPlot + 1, 2].Value = plotVLine.TypeOfElement.ToString();
                        horTable.Cells[rowToPlot + 1, 3].Value = plotVLine.Specification;
                        horTable.Cells[rowToPlot + 1, 4].Value = plotVLine.Length.ToString();
                        horTable.Cells[rowToPlot + 1, 5].Value = "";
                        horTable.Cells[rowToPlot + 1, 6].Value = "";
                        horTable.Cells[rowToPlot + 1, 7].Value = "";
                        rowToPlot += 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the first worksheet whose name matches when case is ignored, the way Excel treats
        /// sheet names, and deletes it. If nothing matches, the workbook is left unchanged.
        /// </summary>
        private void DeleteWorksheet(ExcelPackage package, string worksheetName)
        {
            ExcelWorksheet worksheetToDelete = null;

            foreach (var worksheet in package.Workbook.Worksheets)
            {
                if (string.Compare(worksheet.Name, worksheetName, true) == 0)  // true for case-insensitive comparison
                {
                    worksheetToDelete = worksheet;
                    break;
                }
            }

            if (worksheetToDelete != null)
            {
                package.Workbook.Worksheets.Delete(worksheetToDelete);
            }
        }
    }
}
