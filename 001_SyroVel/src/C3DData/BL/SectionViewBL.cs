/*
 * Builds annotation graphics for one Civil 3D section view. It finds the corridor baselines that
 * follow the section view's alignment at the sample line's station, and takes the applied assembly
 * there. From the points of links coded for the finished top line, it draws a band above the
 * section: dimension lines, offset texts, elevation labels, slope texts and arrow blocks. It draws
 * a matching band below the section from links coded for the datum line. Drawing steps pass one
 * parameter object from step to step and raise or lower the row elevation as they go. Each entity
 * is appended to the drawing as soon as it is made and is also recorded in a list that
 * CreateAnnotationData walks later.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Messaging;
using SyroVel.PL.Models.CrossSectionLabels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyroVel.C3DData.BL
{
    /// <summary>
    /// One instance serves one section view. Construct it, call CollectAnnotationsData, then
    /// CreateAnnotationData. The annotation list is never cleared, so calling
    /// CollectAnnotationsData again adds a second set of entries.
    /// </summary>
    public class SectionViewBL
    {
        #region Constants
        private const string NonApplicableAssemblyCode = "SECANNOT";
        private const string TopPostfix = "-TOP";
        private const string DatumPostfix = "-DATUM";
        private const string TopLayerName = "Top";
        private const string DatumLayerName = "Datum";

        /// <summary>
        /// Keys that tag each entity as it is stored in an annotation model. The TOP_ keys are for
        /// the band above the section and the DATUM_ keys for the band below it.
        /// </summary>
        public const string TOP_FIRST_TICK_KEY = "TopFirstTick";
        public const string TOP_SECOND_TICK_KEY = "TopSecondTick";
        public const string TOP_THIRD_TICK_KEY = "TopThirdTick";
        public const string DATUM_FIRST_TICK_KEY = "DatumFirstTick";
        public const string DATUM_SECOND_TICK_KEY = "DatumSecondTick";
        public const string DATUM_THIRD_TICK_KEY = "DatumThirdTick";
        public const string TOP_DIMENSION_TEXT_KEY = "TopDimensionText";
        public const string TOP_RIGHT_SIDE_KEY = "TopRightSide";
        public const string TOP_LEFT_SIDE_KEY = "TopLeftSide";
        public const string TOP_SIDE_SLOPES_KEY = "TopSideSlopes";
        public const string DATUM_RIGHT_SIDE_KEY = "DatumRightSide";
        public const string DATUM_LEFT_SIDE_KEY = "DatumLeftSide";
        public const string DATUM_DIMENSION_TEXT_KEY = "DatumDimensionText";

        /// <summary>
        /// Format strings for the log; placeholders are filled by string.Format at the call sites
        /// that use it.
        /// </summary>
        const string SectionsPointNotCollectedMessage = "[ERROR] Failed to initialize the list of the Section Points";
        const string FailedCollectCorridorSectionsMessage = "Failed collect corridor section, {0}";
        const string FailedCollectDataBySectionViewMessage = "Failed collect data by section view {0}, {1}";
        const string FailedCollectAssemblyBySamplelineStationMessage = "Failed to find applied assembly by sample line sattion, {0}";
        const string FailedProceedSectionView = "Failed procceed section view {0}, {1}";
        const string FailedCreateTopLevelAnnotatineDataMessage = "Failed to annotate top level, {0}";
        const string FailedCreateDatumLevelAnnotatineDataMessage = "Failed to annotate datum level, {0}";
        const string FailedAnnotateLineMessage = "Failed to gtenerate annotation data, {0}";
        const string FailedGetSampleLIneBySLIDMessage = "Failed to get sample line by sample line id {0}";
        const string FailedCollectSampleLineAlignmentMessage = "Failed to get alignment by sample line {0}, {1}";
        #endregion


        #region Fields
        /// <summary>
        /// Both services are resolved from App when the instance is created, so they must be
        /// registered before the constructor runs.
        /// </summary>
        readonly IC3DDataAccess _c3DDataAccess = App.GetService<IC3DDataAccess>();
        readonly ILogService log = App.GetService<ILogService>();

        /// <summary>
        /// Supplies the handle written into every entity's XData, the sample line to follow, and
        /// the offset/elevation-to-drawing mapping (FindXYAtOffsetAndElevation) used for every
        /// placement.
        /// </summary>
        private SectionView _sectionView;
        /// <summary>
        /// Multiplier for every drawn size. With scale 1, text height is 1.9, ticks span 2 units
        /// each way, and label nudges are 2.3; with scale 2 all of these double.
        /// </summary>
        private double _scale;
        /// <summary>
        /// Filled by the Draw methods in drawing order and read by CreateAnnotationData.
        /// </summary>
        private List<AnnotationDataM> _sectionAnnotationList;
        /// <summary>
        /// Database of the document active at construction; FindSampleLineAlignment searches
        /// alignments in it.
        /// </summary>
        private Database hostDb;
        /// <summary>
        /// Base layer name; the top band goes on this name plus "-TOP" and the datum band on this
        /// name plus "-DATUM".
        /// </summary>
        private string _sectionLayerName;
        #endregion


        #region Constructors
        public SectionViewBL(SectionView sectionView, double scale)
        {
            _sectionView = sectionView;
            _sectionAnnotationList = new List<AnnotationDataM>();
            // Binds the instance to whichever document is active at this moment, even if the user
            // switches documents later.
            hostDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            _scale = scale;
            _sectionLayerName = "-XN";
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Walks every section of the sample line and, for each corridor baseline that follows the
        /// same alignment and covers the sample line's station, draws the top and datum bands.
        /// </summary>
        public void CollectAnnotationsData()
        {
            _sectionLayerName = "-XN";
            // Creates the base layer before any drawing. The band layers are created later by the
            // Proceed methods.
            _c3DDataAccess.CreateLayer(_sectionLayerName, 7, false);
            // The returned buffer is not kept; each Proceed method builds its own.
            _c3DDataAccess.CreateXData(AppConstants.XDATA_C3D_HANDLE, _sectionView.Handle.ToString());

            try
            {
                // A null alignment or sample line has already been logged inside the call, so the
                // method simply returns and draws nothing.
                Alignment alignment = CollectSampleLineSectionAlignment(out SampleLine sampleLine);
                if (alignment == null || sampleLine == null)
                {
                    return;
                }

                // A sample line can carry several sections (surface, corridor, and so on); only
                // those that resolve to a corridor survive the null check below.
                foreach (var sectionId in sampleLine.GetSectionIds())
                {
                    try
                    {
                        var corridor = CollectCorridorSection(sectionId);
                        if (corridor == null)
                        {
                            continue;
                        }

                        foreach (var baseline in corridor.Baselines)
                        {
                            // Only baselines built on the section view's own alignment are used;
                            // baselines of other alignments in the same corridor are ignored.
                            if (baseline.AlignmentId == alignment.Id)
                            {
                                // Both ends are inclusive, so a sample line at exactly the
                                // baseline start or end station is still processed.
                                if ((sampleLine.Station >= baseline.StartStation) && (sampleLine.Station <= baseline.EndStation))
                                {
                                    AppliedAssembly appliedAssembly = CollectAppliedAssemblyAtStation(sampleLine.Station, baseline);

                                    if (appliedAssembly == null)
                                    {
                                        // Caught by the catch just below, so only this section is
                                        // abandoned and the loop moves on to the next section id.
                                        throw new Exception($"{FailedCollectAssemblyBySamplelineStationMessage}, {sampleLine.Station}" + AppConstants.MESSAGE_BREAK);
                                    }

                                    // Top first, then datum. Each opens its own transaction and
                                    // catches its own errors, so a failure in the top band does
                                    // not stop the datum band.
                                    ProceedAppliedAssemblyFinsishLinks(baseline, appliedAssembly);
                                    ProceedApplidedAssemblyDaylightLinks(baseline, appliedAssembly);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from one section (corridor lookup, assembly lookup) are logged
                        // here without ending the loop.
                        log.Err($"{string.Format(FailedCollectCorridorSectionsMessage, ex.Message)}" + AppConstants.MESSAGE_BREAK);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-section loop.
                log.Err($"{string.Format(FailedCollectDataBySectionViewMessage, _sectionView.DisplayName, ex.Message)}" + AppConstants.MESSAGE_BREAK);
            }
        }
        /// <summary>
        /// Returns the applied assembly only when refStation matches one of the baseline's sorted
        /// stations exactly. For example, with assembly stations 95 and 105, a sample line at 100
        /// yields null. The first exact match ends the scan.
        /// </summary>
        private AppliedAssembly CollectAppliedAssemblyAtStation(double refStation, Baseline baseline)
        {
            AppliedAssembly appliedAssembly = null;
            var applidedAssemblyStations = baseline.SortedStations();

            foreach (var station in applidedAssemblyStations)
            {
                // Exact double equality: a station differing only by rounding (100.0 versus
                // 100.0000001) does not match.
                if (station == refStation)
                {
                    appliedAssembly = baseline.GetAppliedAssemblyAtStation(station);
                    break;
                }
            }

            return appliedAssembly;
        }
        /// <summary>
        /// Walks the recorded annotation list and appends each stored entity to the block table
        /// record returned by GetBlockTableRec, dispatching on the model type. Any exception is
        /// logged and ends the walk.
        /// </summary>
        public void CreateAnnotationData()
        {
            try
            {
                using (Transaction tr = _c3DDataAccess.StartTransaction(out _, true))
                {
                    // Uses this class's own GetActiveDocBlockTableId, which reads the document
                    // active now rather than hostDb.
                    BlockTable bt = tr.GetObject(GetActiveDocBlockTableId(), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as BlockTable;
                    using (BlockTableRecord btr = _c3DDataAccess.GetBlockTableRec(tr, bt, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite))
                    {
                        // The three branches are exclusive; each handles only the entity type its
                        // model is expected to hold.
                        for (int i = 0; i < _sectionAnnotationList.Count; i++)
                        {
                            if (_sectionAnnotationList[i] is AnnotationSlopesM)
                            {
                                foreach (Autodesk.AutoCAD.Runtime.RXObject rx in (_sectionAnnotationList[i] as AnnotationSlopesM).SlopesList)
                                {
                                    if (rx is Line)
                                    {
                                        Line ln = rx as Line;
                                        btr.AppendEntity(ln);
                                        tr.AddNewlyCreatedDBObject(ln, true);
                                    }
                                }
                            }
                            else if (_sectionAnnotationList[i] is AnnotationTextM)
                            {
                                // Only DBText entries are taken from AnnotationTextM. The Line
                                // objects that DrawDatumRightSide stores in AnnotationTextM are
                                // passed over here.
                                foreach (Autodesk.AutoCAD.Runtime.RXObject rx in (_sectionAnnotationList[i] as AnnotationTextM).DimensionList)
                                {
                                    if (rx is DBText)
                                    {
                                        DBText text = rx as DBText;
                                        btr.AppendEntity(text);
                                        tr.AddNewlyCreatedDBObject(text, true);
                                    }
                                }
                            }
                            else if (_sectionAnnotationList[i] is AnnotationDimensionM)
                            {
                                // Any non-null entry is cast with as and appended without a
                                // further type check.
                                foreach (Autodesk.AutoCAD.Runtime.RXObject rx in (_sectionAnnotationList[i] as AnnotationDimensionM).BlockReferenceList)
                                {
                                    if (rx != null)
                                    {
                                        BlockReference bref = rx as BlockReference;
                                        btr.AppendEntity(bref);
                                        tr.AddNewlyCreatedDBObject(bref, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Err($"{string.Format(FailedAnnotateLineMessage, ex.Message)}" + AppConstants.MESSAGE_BREAK);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Block table id of the document active at the time of the call, used only by
        /// CreateAnnotationData.
        /// </summary>
        private ObjectId GetActiveDocBlockTableId()
        {
            Document activeDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database database = activeDocument.Database;

            return database.BlockTableId;
        }
        /// <summary>
        /// Проверяет высотные точки Top линий, рассчитывает расстояния и уклоны,
        /// создает засечки, горизонтальные линии и подписи, записывает их в структуру 
        /// </summary>
        /// <param name="baseline"></param>
        /// <param name="appliedAssembly"></param>
        private void ProceedAppliedAssemblyFinsishLinks(Baseline baseline, AppliedAssembly appliedAssembly)
        {
            // Builds the top band. It collects the points of every link coded for the finished top
            // line, sorts them by offset, and sets the first row 15 scaled units above the highest
            // point. It then draws the dimension row, the elevation labels on either side and the
            // slope labels. Failures, including an empty point set, are logged and do not
            // propagate.
            try
            {
                // When StartTransaction hands back a transaction that already exists,
                // isNewTransaction is false and the commit below is left to its owner.
                using (Transaction tr = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false))
                {

                    BlockTable? bt = tr.GetObject(_c3DDataAccess.GetActiveDocBlockTableId(), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as BlockTable;
                    using (BlockTableRecord btr = _c3DDataAccess.GetBlockTableRec(tr, bt, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite))
                    {
                        List<XYZM> xyzList = new List<XYZM>();

                        var topStackListLayerName = _sectionLayerName + TopPostfix;
                        // Created before any entity is placed on it.
                        _c3DDataAccess.CreateLayer(topStackListLayerName, 7, false);

                        // Every top-band entity receives this same buffer, tying it to the section
                        // view's handle.
                        ResultBuffer sectionViewRb = _c3DDataAccess.CreateXData(AppConstants.XDATA_C3D_HANDLE, _sectionView.Handle.ToString());
                        WriteRegApp(AppConstants.XDATA_C3D_HANDLE);

                        #region Находим локальные координаты точек, по которым построена верхняя линия поперечника
                        // Links that are null or lack the code are skipped. Points from all
                        // matching links go into one list.
                        for (int i = 0; i < appliedAssembly.Links.Count; i++)
                        {
                            CalculatedLink calculatedLink = appliedAssembly.Links[i];
                            if (calculatedLink != null)
                            {
                                // Case-insensitive match against the link's corridor codes.
                                if (IsCorridoeExist(ref calculatedLink, "C_CY_TOP_FIN"))
                                {
                                    //Осторожна, костыль! 
                                    //Некоторые индексы CalculatedPoints не упорядочены по вертикали. 
                                    //Проверю случайную точку по высоте, чтобы определить в каую сторону поперечника отнести координаты точки
                                    //И затем передвину горизонтальную координату на 0.000001 метра
                                    double pointsAvgElevation = 0;
                                    for (int j = 0; j < calculatedLink.CalculatedPoints.Count; j++)
                                    {
                                        // Averages the Y component of each point's
                                        // station/offset/elevation triple. For a link with no
                                        // points the division gives NaN, but the following loop
                                        // then runs zero times.
                                        pointsAvgElevation += calculatedLink.CalculatedPoints[j].StationOffsetElevationToBaseline.Y;
                                    }
                                    pointsAvgElevation /= calculatedLink.CalculatedPoints.Count;

                                    for (int j = 0; j < calculatedLink.CalculatedPoints.Count; j++)
                                    {
                                        Point3d pt = calculatedLink.CalculatedPoints[j].StationOffsetElevationToBaseline;
                                        // The world point is computed before the nudge below, so
                                        // only the local point is shifted.
                                        Point3d ptXYZ = baseline.StationOffsetElevationToXYZ(pt);
                                        // Moves the point 0.000001 toward the average. For Y
                                        // values -3, 0 and 3 (average 0), they become -2.999999,
                                        // 0.000001 and 2.999999. A value equal to the average
                                        // moves upward.
                                        pt = (pt.Y > pointsAvgElevation) ? new Point3d(pt.X, (pt.Y - 0.000001), pt.Z) : new Point3d(pt.X, (pt.Y + 0.000001), pt.Z);
                                        // XYZM.CreatemXYZ receives the current list, and a null
                                        // result is simply not added.
                                        RegMXYZArray(ptXYZ, pt, ref xyzList);
                                    }

                                }
                            }
                        }

                        // Thrown into this method's own catch, so the top band is skipped while
                        // the datum band still runs.
                        if (xyzList.Count == 0) { throw new Exception("-TOP link points not collected" + AppConstants.MESSAGE_BREAK); }

                        bool completed = false;
                        // Bubble sort by offset ascending, repeated until a pass makes no swap.
                        // Points with equal offsets keep their collection order. Every later step
                        // relies on this left-to-right order.
                        do
                        {
                            completed = true;
                            for (int i = 1; i < xyzList.Count; i++)
                            {
                                if (xyzList[i].Offset < xyzList[i - 1].Offset)
                                {
                                    XYZM temp = xyzList[i - 1];
                                    XYZM temp2 = xyzList[i];
                                    xyzList[i - 1] = temp2;
                                    xyzList[i] = temp;
                                    completed = false;
                                }
                            }
                        }
                        while (!completed);
                        #endregion

                        #region Ищем минимальную и максимальную локальную координату, по которым построена линии поперечника
                        // Starting values of ±9999 mean that an elevation above 9999 or below
                        // -9999 would not replace them.
                        double max = -9999;
                        double min = 9999;

                        for (int i = 0; i < xyzList.Count; i++)
                        {
                            if (max < xyzList[i].Z) { max = xyzList[i].Z; }
                            if (min > xyzList[i].Z) { min = xyzList[i].Z; }

                        }
                        #endregion

                        // The first row sits 15 scaled units above the highest point. With a
                        // highest point at 100 and scale 1, the row is at 115.
                        max += 15 * _scale;

                        // The return value is the elevation of the next row up; the elevation
                        // label calls below use it. Only min is used from the two extremes here.
                        max = DrawTopLeftSide(tr, btr, xyzList, topStackListLayerName, sectionViewRb, max, out AnnotaionParamsM parameterSet);
                        // Places elevation labels for points at or right of offset 0. It records
                        // where the first of them landed so the left-side labels can avoid it.
                        string topLinePoint = DrawTopSlopes(tr, btr, xyzList, topStackListLayerName, sectionViewRb, max, ref parameterSet);
                        // Places labels for points left of offset 0, reading FirstRightPoz and
                        // SaveX that the previous call left in parameterSet.
                        DrawTopRightSide(tr, btr, xyzList, topStackListLayerName, sectionViewRb, max, ref parameterSet, ref topLinePoint);

                        #region Подпись Максимальные уклоны
                        // Slope texts and arrows follow the actual section line, not a row.
                        DrawMaxSlopesLabelBlocks(tr, btr, xyzList, topStackListLayerName, sectionViewRb, ref parameterSet);
                        #endregion
                    }

                    // Only a transaction this method started is committed here; an inherited one
                    // stays open for its owner.
                    if (isNewTransaction)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Err($"{string.Format(FailedCreateTopLevelAnnotatineDataMessage, ex.Message)}" + AppConstants.MESSAGE_BREAK);
            }
        }
        /// <summary>
        /// For each neighbouring pair of points, writes the slope along the segment. It draws an
        /// arrow block under percentage labels, and writes the last positions back into
        /// parameterSet. If the arrow block cannot be found or created, nothing is drawn and
        /// parameterSet is rewritten with its own values.
        /// </summary>
        private void DrawMaxSlopesLabelBlocks(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string topStackListLayerName, ResultBuffer sectionViewRb, ref AnnotaionParamsM parameterSet)
        {
            double x = parameterSet.X_World;
            double y = parameterSet.Y_World;
            Point2d pos1 = parameterSet.Pos1;
            Point2d pos2 = parameterSet.Pos2;
            Point3d point1 = parameterSet.Dp1;
            DBText oText = parameterSet.OText;

            ObjectId arrowBlockId = GetWhiteCircleBlockObjId();

            if (arrowBlockId != ObjectId.Null)
            {
                for (int i = 1; i < xyzList.Count; i++)
                {
                    // Non-negative because the list is sorted by offset.
                    double offset = xyzList[i].Offset - xyzList[i - 1].Offset;
                    double elevationDelta = xyzList[i].Z - xyzList[i - 1].Z;
                    double slope = Math.Abs(elevationDelta / offset) * 100;

                    // Skips near-vertical pairs (offset gap of 0.01 or less) and near-flat ones
                    // (slope under 0.01 percent).
                    if (Math.Abs(offset) <= 0.01 || slope < 0.01)
                    {
                        continue;
                    }

                    string slopeText;
                    // Gentle slopes are shown as a percentage, for example a rise of 0.25 over 10
                    // gives 2.5 → "2.5%".
                    if (slope <= 10)
                    {
                        slopeText = slope.ToString("0.#####") + "%";
                    }
                    else
                    {
                        // Steeper slopes become ratios. 50% gives 100/50 = 2, shown as "1:2"; 200%
                        // gives 200 × 0.01 = 2, shown as "2:1". The two forms split at exactly
                        // 100%.
                        double ratio = slope <= 100 ? 100 / slope : slope * 0.01;
                        string ratioText = ratio.ToString("0.#####");

                        for (int j = 1; j < ratioText.Length; j++)
                        {
                            string lastChar = ratioText.Substring(ratioText.Length - 1, 1);
                            if (!(lastChar == "0" || lastChar == "." || lastChar == ","))
                            {
                                break;
                            }
                            ratioText = ratioText.Substring(1, ratioText.Length - 1);
                        }

                        slopeText = slope <= 100 ? "1:" + ratioText : ratioText + ":1";
                    }

                    // Uses the points' real elevations, so the text sits on the section line
                    // rather than on a band row.
                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i - 1].Offset, xyzList[i - 1].Z, ref x, ref y);
                    pos1 = new Point2d(x, y);

                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, xyzList[i].Z, ref x, ref y);
                    pos2 = new Point2d(x, y);

                    double angle = MathUtils.AngleFromXAxis(pos1.ToArray(), pos2.ToArray());
                    double reverseAngle = MathUtils.AngleFromXAxis(pos2.ToArray(), pos1.ToArray());

                    // Midpoint of the segment in drawing space, raised by one text height.
                    point1 = new Point3d((pos1.X + pos2.X) * 0.5, (pos1.Y + pos2.Y) * 0.5 + 1.9 * _scale, 0);

                    DBText text = new DBText 
                    { 
                        TextString = slopeText, 
                        Position = point1, 
                        HorizontalMode = TextHorizontalMode.TextCenter, 
                        VerticalMode = TextVerticalMode.TextBottom, 
                        AlignmentPoint = point1
                    };

                    text.Layer = topStackListLayerName;
                    text.Height = 1.9 * _scale;
                    // Aligns the text with the segment, using the angle MathUtils.AngleFromXAxis
                    // returns from the first point to the second.
                    text.Rotation = angle;
                    text.XData = sectionViewRb;
                    oText = text;

                    AnnotationTextM annoLine = new AnnotationTextM();
                    // Slope texts are stored under TOP_SECOND_TICK_KEY.
                    annoLine.AddRXObject(TOP_SECOND_TICK_KEY, oText);
                    _sectionAnnotationList.Add(annoLine);

                    // Appended now; the list entry keeps a reference to the same object.
                    btr.AppendEntity(oText);
                    tr.AddNewlyCreatedDBObject(oText, true);

                    // Arrows accompany only percentage labels (10% or less); ratio labels stand
                    // alone.
                    if (slope <= 10)
                    {
                        // Half a text height below the text's bottom-centre point, so the arrow
                        // sits between the text and the line.
                        point1 += new Vector3d(0, -1.9 * _scale * 0.5, 0);

                        BlockReference arrow = new BlockReference(point1, arrowBlockId) 
                        { 
                            Rotation = 0, 
                            ScaleFactors = new Scale3d(_scale, _scale, _scale)
                        };

                        arrow.Layer = topStackListLayerName;
                        arrow.XData = sectionViewRb;
                        // The block's arrowhead is at its +X end. If AngleFromXAxis gives the
                        // direction from its first argument to its second, the arrow points toward
                        // the lower end: along the segment when the second point is not higher,
                        // otherwise reversed.
                        arrow.Rotation = elevationDelta <= 0 ? angle : reverseAngle;

                        AnnotationDimensionM annoBlock = new AnnotationDimensionM();
                        annoBlock.AddRXObject(string.Empty, arrow);
                        _sectionAnnotationList.Add(annoBlock);

                        btr.AppendEntity(arrow);
                        tr.AddNewlyCreatedDBObject(arrow, true);
                    }
                }
            }

            // Written back so later steps can reuse the last positions.
            parameterSet.X_World = x;
            parameterSet.Y_World = y;
            parameterSet.Pos1 = pos1;
            parameterSet.Pos2 = pos2;
            parameterSet.Dp1 = point1;
            parameterSet.OText = oText;
        }
        /// <summary>
        /// Writes an elevation label, rotated vertical, for each point at offset 0 or to its right.
        /// Labels sit on the row elevation passed in as min and are moved sideways to avoid
        /// crowding. The method returns the last label's text, or an empty string when no point is
        /// at or right of offset 0.
        /// </summary>
        private string DrawTopSlopes(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string topStackListLayerName, ResultBuffer sectionViewRb, double min, ref AnnotaionParamsM parameterSet)
        {
            double x = parameterSet.X_World;
            double y = parameterSet.Y_World;
            Point2d pos1 = parameterSet.Pos1;
            Point3d point1 = parameterSet.Dp1;
            double offset = parameterSet.Offset;
            double firstRightPoz = parameterSet.FirstRightPoz;
            double saveX = parameterSet.SaveX;
            DBText oText = parameterSet.OText;

            // -999999 marks that no right-side label has been placed yet; DrawTopRightSide tests
            // for the same value.
            firstRightPoz = -999999;
            // Starts the collision tracker 100 units left of the position carried in, so the first
            // label is never pushed.
            saveX = pos1.X - 100;
            string tickText = string.Empty;

            for (int i = 0; i < xyzList.Count; i++)
            {
                // Only offsets of zero or more; negative offsets are handled by DrawTopRightSide.
                if (xyzList[i].Offset >= 0)
                {
                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                    pos1 = new Point2d(x, y);

                    // The last point has no right neighbour, so it keeps the gap measured for the
                    // previous point.
                    if (i < (xyzList.Count - 1))
                    {
                        offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);
                    }

                    // When the gap to the next point is narrower than one text height, the label
                    // shifts 2.3 scaled units left so neighbours don't overlap.
                    if (offset < 1.9 * _scale)
                    {
                        pos1 = pos1 + new Vector2d((-1) * (2.3 * _scale), 0);
                    }

                    // Keeps labels at least one text height apart. With scale 1, a previous label
                    // at 50 and a new one at 51, the gap 1 < 1.9 moves the new one to 52.3.
                    if (pos1.X - saveX < 1.9 * _scale)
                    {
                        pos1 = new Point2d((saveX + (2.3 * _scale)), pos1.Y);
                    }

                    tickText = xyzList[i].Z.ToString("0.#####");
                    // With this justification the text is placed by AlignmentPoint, which carries
                    // the computed spot; Position is only a starting value.
                    DBText text = new DBText 
                    { 
                        TextString = tickText,
                        Position = point1, 
                        HorizontalMode = TextHorizontalMode.TextLeft, 
                        VerticalMode = TextVerticalMode.TextVerticalMid, 
                        AlignmentPoint = new Point3d(pos1.X, pos1.Y, 0)
                    };

                    text.Layer = topStackListLayerName;
                    text.Height = 1.9 * _scale;
                    // Math.Atan(1) × 2 is π/2, so the label reads vertically.
                    text.Rotation = Math.Atan(1) * 2; 
                    text.XData = sectionViewRb;
                    oText = text;

                    AnnotationTextM annoLine = new AnnotationTextM();
                    annoLine.AddRXObject(TOP_SIDE_SLOPES_KEY, text);
                    _sectionAnnotationList.Add(annoLine);

                    btr.AppendEntity(text);
                    tr.AddNewlyCreatedDBObject(text, true);

                    // The next label is checked against where this one actually landed, after any
                    // nudges.
                    saveX = pos1.X;

                    // Remembers the first right-side label's X; DrawTopRightSide uses it as the
                    // boundary its labels must stay left of.
                    if (firstRightPoz == -999999) { firstRightPoz = saveX; }
                }
            }

            parameterSet.X_World = x;
            parameterSet.Y_World = y;
            parameterSet.Offset = offset;
            parameterSet.FirstRightPoz = firstRightPoz;
            parameterSet.SaveX = saveX;
            parameterSet.Pos1 = pos1;
            parameterSet.OText = oText;

            // Only the text of the final right-side label is returned.
            return tickText;
        }
        /// <summary>
        /// Draws the dimension row at elevation min. It places a diagonal tick at the leftmost
        /// point, then for each pair of points more than 0.01 apart a horizontal line and a tick at
        /// its right end. Above each line it writes the offset gap. It returns the elevation for
        /// the next row and creates parameterSet from the last positions.
        /// </summary>
        private double DrawTopLeftSide(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string topStackListLayerName, ResultBuffer sectionViewRb, double min, out AnnotaionParamsM parameterSet)
        {
            double x = double.MinValue;
            double y = double.MinValue;

            // xyzList[0] requires at least one point; the caller throws before reaching here when
            // the list is empty.
            _sectionView.FindXYAtOffsetAndElevation(xyzList[0].Offset, min, ref x, ref y);
            Point2d pos1 = new Point2d(x, y);
            Point2d pos2 = Point2d.Origin;

            // A tick is a diagonal line from (-1,-1) to (+1,+1) scaled units around the point, 2 ×
            // scale wide and high.
            Point3d point1 = new Point3d((pos1.X - 1.0f * _scale), (pos1.Y - 1 * _scale), 0);
            Point3d point3 = new Point3d((pos1.X + 1.0f * _scale), (pos1.Y + 1.0f * _scale), 0);

            Line polyLine = new Line(point1, point3);
            polyLine.Layer = topStackListLayerName;
            polyLine.XData = sectionViewRb;

            AnnotationSlopesM annoLine = new AnnotationSlopesM();
            annoLine.AddRXObject(TOP_LEFT_SIDE_KEY, polyLine);
            _sectionAnnotationList.Add(annoLine);

            btr.AppendEntity(polyLine);
            tr.AddNewlyCreatedDBObject(polyLine, true);

            double offset = double.MinValue;

            // Pairs 0.01 apart or less get no line or tick, so coincident points do not leave
            // zero-length segments.
            for (int i = 0; i < xyzList.Count - 1; i++)
            {
                offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);

                if (offset <= 0.01)
                {
                    continue;
                }

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                pos1 = new Point2d(x, y);

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i + 1].Offset, min, ref x, ref y);
                pos2 = new Point2d(x, y);

                Line horPolyLine = new Line(new Point3d(pos1.X, pos1.Y, 0), new Point3d(pos2.X, pos2.Y, 0));
                horPolyLine.Layer = topStackListLayerName;
                horPolyLine.XData = sectionViewRb;
                polyLine = horPolyLine;

                annoLine = new AnnotationSlopesM();
                annoLine.AddRXObject(TOP_LEFT_SIDE_KEY, polyLine);
                _sectionAnnotationList.Add(annoLine);

                btr.AppendEntity(polyLine);
                tr.AddNewlyCreatedDBObject(polyLine, true);

                // Each segment closes with a tick at its right end; together with the first tick
                // this marks every dimensioned point.
                point1 = new Point3d((pos2.X - 1.0f * _scale), (pos2.Y - 1 * _scale), 0);
                point3 = new Point3d((pos2.X + 1.0f * _scale), (pos2.Y + 1.0f * _scale), 0);

                Line verPolyLine = new Line(point1, point3);
                verPolyLine.Layer = topStackListLayerName;
                verPolyLine.XData = sectionViewRb;
                polyLine = verPolyLine;

                annoLine = new AnnotationSlopesM();
                annoLine.AddRXObject(TOP_FIRST_TICK_KEY, polyLine);
                _sectionAnnotationList.Add(annoLine);

                btr.AppendEntity(polyLine);
                tr.AddNewlyCreatedDBObject(polyLine, true);
            }

            #region Проставление укпонов 

            DBText oText2 = null;

            bool increaseStep = false;

            // A second pass over the same pairs with the same 0.01 threshold, writing the gap
            // length above each segment.
            for (int i = 0; i < xyzList.Count - 1; i++)
            {
                offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);

                if (offset <= 0.01)
                {
                    continue;
                }

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                pos1 = new Point2d(x, y);

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i + 1].Offset, min, ref x, ref y);
                pos2 = new Point2d(x, y);

                // Centred over the segment, one scaled unit above the row.
                point1 = new Point3d((pos1.X + pos2.X) * 0.5, pos1.Y + (1.0f * _scale), 0);

                DBText text 
                    = new DBText 
                    { 
                        TextString = offset.ToString("0.#####"),
                        Position = point1, 
                        HorizontalMode = TextHorizontalMode.TextMid,
                        VerticalMode = TextVerticalMode.TextBottom, 
                        AlignmentPoint = point1 
                    };

                text.Layer = topStackListLayerName;
                text.Height = 1.9 * _scale;
                text.Rotation = 0; 
                text.XData = sectionViewRb;
                oText2 = text;

                // Compares the text's drawn width with the offset gap. A wider text is lifted to
                // 2.85 scaled units above the row (1.9 plus half of 1.9), and the next row moves
                // up an extra text height.
                if ((oText2.GeometricExtents.MaxPoint.X - oText2.GeometricExtents.MinPoint.X) > offset)
                {
                    point1 = new Point3d(((pos1.X + pos2.X) * 0.5), (pos1.Y + 1.9 * _scale + 1.9 * _scale * 0.5), 0);
                    oText2.Position = point1;
                    oText2.AlignmentPoint = point1;
                    increaseStep = true;
                }

                AnnotationTextM annoLine2 = new AnnotationTextM();
                annoLine2.AddRXObject(TOP_FIRST_TICK_KEY, oText2);
                _sectionAnnotationList.Add(annoLine2);

                btr.AppendEntity(oText2);
                tr.AddNewlyCreatedDBObject(oText2, true);
            }
            #endregion

            // Next row elevation: min + 1.5s + 3.8s, or + 5.7s if any text was lifted. With min
            // 115 and scale 1 this gives 120.3 or 122.2.
            min = min + (1.5 * _scale) + (increaseStep 
                ? 1.9 * 3 * _scale 
                : 1.9 * 2 * _scale);

            // OText2 is null and Offset stays at double.MinValue when the list has a single point.
            parameterSet = new AnnotaionParamsM() 
            { 
                X_World = x, 
                Y_World = y, 
                Pos1 = pos1, 
                Pos2 = pos2, 
                Dp1 = point1, 
                Offset = offset, 
                OText = oText2 
            };

            return min;
        }
        /// <summary>
        /// Writes vertical elevation labels for points left of offset 0, walking from the point
        /// nearest 0 outward to the left. Each label stays at least one text height left of the
        /// label placed before it. sTemp is overwritten with the last label's text.
        /// </summary>
        private void DrawTopRightSide(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string topStackListLayerName, ResultBuffer sectionViewRb, double min, ref AnnotaionParamsM parameterSet, ref string sTemp)
        {
            double x = parameterSet.X_World;
            double y = parameterSet.Y_World;
            Point2d pos1 = parameterSet.Pos1;
            Point3d point1 = parameterSet.Dp1;
            double offset = parameterSet.Offset;
            DBText oText = parameterSet.OText;
            double firstRightPoz = parameterSet.FirstRightPoz;
            double saveX = parameterSet.SaveX;

            // Position of the rightmost point; used only to seed saveX below.
            _sectionView.FindXYAtOffsetAndElevation(xyzList[xyzList.Count - 1].Offset, min, ref x, ref y);
            pos1 = new Point2d(x, y);

            // With no right-side label, the tracker starts 100 units right of the rightmost point,
            // so the first left label is not pushed.
            saveX = pos1.X + 100;

            // Otherwise the first right-side label's X is the boundary.
            if (firstRightPoz != -999999) { saveX = firstRightPoz; }

            // Walking backwards over the sorted list visits negative offsets from closest-to-zero
            // to most negative.
            for (int i = xyzList.Count - 1; i >= 0; i--)
            {
                if (xyzList[i].Offset < 0)
                {
                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                    pos1 = new Point2d(x, y);
                    if (i > 0)
                    {
                        offset = Math.Abs(xyzList[i].Offset - xyzList[i - 1].Offset);
                    }

                    // Mirror of the right side: a narrow gap to the left neighbour shifts the
                    // label 2.3 scaled units right.
                    if (offset < 1.9 * _scale)
                    {
                        pos1 = pos1 + new Vector2d((2.3 * _scale), 0);
                    }

                    // A label closer than one text height to the previous one (on its right) is
                    // moved to 2.3 scaled units left of it.
                    if (saveX - pos1.X < 1.9 * _scale)
                    {
                        pos1 = new Point2d((saveX - 2.3 * _scale), pos1.Y);
                    }

                    sTemp = xyzList[i].Z.ToString("0.#####");
                    DBText text =
                        new DBText
                        {
                            TextString = sTemp,
                            Position = point1,
                            HorizontalMode = TextHorizontalMode.TextLeft,
                            VerticalMode = TextVerticalMode.TextVerticalMid,
                            AlignmentPoint = new Point3d(pos1.X, pos1.Y, 0)
                        };

                    text.Layer = topStackListLayerName;
                    text.Height = 1.9 * _scale;
                    text.Rotation = Math.Atan(1) * 2;
                    text.XData = sectionViewRb;
                    oText = text;

                    AnnotationTextM annoLine = new AnnotationTextM();
                    // Left-side elevation labels are stored under TOP_THIRD_TICK_KEY.
                    annoLine.AddRXObject(TOP_THIRD_TICK_KEY, oText);
                    _sectionAnnotationList.Add(annoLine);

                    btr.AppendEntity(oText);
                    tr.AddNewlyCreatedDBObject(oText, true);

                    saveX = pos1.X;
                }
            }

            // FirstRightPoz is passed through unchanged.
            parameterSet.X_World = x;
            parameterSet.Y_World = y;
            parameterSet.Offset = offset;
            parameterSet.FirstRightPoz = firstRightPoz;
            parameterSet.SaveX = saveX;
            parameterSet.Pos1 = pos1;
            parameterSet.OText = oText;
        }
        /// <summary>
        /// Проверяет высотные точки Datum линий, рассчитывает расстояния,
        /// создает засечки, горизонтальные линии и подписи, записывает их в структуру 
        /// </summary>
        /// <param name="baseline"></param>
        /// <param name="appliedAssembly"></param>
        private void ProceedApplidedAssemblyDaylightLinks(Baseline baseline, AppliedAssembly appliedAssembly)
        {
            // Builds the datum band below the section, the mirror of the top band. It collects
            // points from links coded for the finished daylight line and sorts them. Rows are
            // placed downward from the lowest point, leaving room for a caption measured from a
            // vertical text. There are no slope labels in this band.
            try
            {
                using (Transaction tr = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false))
                {
                    BlockTable bt = tr.GetObject(_c3DDataAccess.GetActiveDocBlockTableId(), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as BlockTable;

                    using (BlockTableRecord btr = _c3DDataAccess.GetBlockTableRec(tr, bt, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite))
                    {
                        List<XYZM> xyzList = new List<XYZM>();

                        var datumStackListLayerName = _sectionLayerName + DatumPostfix;
                        // Created before any entity is placed on it.
                        _c3DDataAccess.CreateLayer(datumStackListLayerName, 7, false);

                        DBText? tempText = null;
                        ResultBuffer sectionViewRb = new ResultBuffer();

                        WriteRegApp(AppConstants.XDATA_C3D_HANDLE);
                        // Replaces the empty buffer made just above; this one carries the section
                        // view handle.
                        sectionViewRb = _c3DDataAccess.CreateXData(AppConstants.XDATA_C3D_HANDLE, _sectionView.Handle.ToString());

                        #region Находим локальные координаты точек, по которым построена верхняя линия поперечника
                        for (int i = 0; i < appliedAssembly.Links.Count; i++)
                        {
                            CalculatedLink calculatedLink = appliedAssembly.Links[i];
                            if (calculatedLink != null)
                            {
                                // Same gathering and nudging as the top band, but for links with
                                // this code.
                                if (IsCorridoeExist(ref calculatedLink, "C_CY_DL_FIN"))
                                {
                                    //Осторожна, костыль! 
                                    //Некоторые индексы CalculatedPoints не упорядочены по вертикали. 
                                    //Проверю случайную точку по высоте, чтобы определить в каую сторону поперечника отнести координаты точки
                                    //И затем передвину.
                                    double pointsAvgElevation = 0;
                                    for (int j = 0; j < calculatedLink.CalculatedPoints.Count; j++)
                                    {
                                        pointsAvgElevation += calculatedLink.CalculatedPoints[j].StationOffsetElevationToBaseline.Y;
                                    }
                                    pointsAvgElevation /= calculatedLink.CalculatedPoints.Count;

                                    for (int j = 0; j < calculatedLink.CalculatedPoints.Count; j++)
                                    {
                                        Point3d pt = calculatedLink.CalculatedPoints[j].StationOffsetElevationToBaseline;
                                        Point3d ptXYZ = baseline.StationOffsetElevationToXYZ(pt);
                                        // Nudged toward the link's average Y by 0.000001; the
                                        // world point above is taken before the nudge.
                                        pt = (pt.Y > pointsAvgElevation) ? new Point3d(pt.X, (pt.Y - 0.000001), pt.Z) : new Point3d(pt.X, (pt.Y + 0.000001), pt.Z);
                                        RegMXYZArray(ptXYZ, pt, ref xyzList);
                                    }

                                }
                            }
                        }

                        // Caught below, so only the datum band is skipped.
                        if (xyzList.Count == 0) 
                        { 
                            throw new Exception("-DATUM link points not collected" + AppConstants.MESSAGE_BREAK);
                        }

                        // Same ascending sort by offset as the top band.
                        bool completed = false;
                        do
                        {
                            completed = true;
                            for (int i = 1; i < xyzList.Count; i++)
                            {
                                if (!(xyzList[i].Offset >= xyzList[i - 1].Offset))
                                {
                                    XYZM temp = xyzList[i - 1];
                                    XYZM temp2 = xyzList[i];
                                    xyzList[i - 1] = temp2;
                                    xyzList[i] = temp;
                                    completed = false;
                                }
                            }
                        }
                        while (!completed);
                        #endregion


                        #region Ищем минимальную и максимальную локальную координату, по которым построена линии поперечника
                        // Only min is used below.
                        double max = -9999;
                        double min = 9999;

                        for (int i = 0; i < xyzList.Count; i++)
                        {
                            if (max < xyzList[i].Z)
                            {
                                max = xyzList[i].Z;
                            }
                            if (min > xyzList[i].Z)
                            {
                                min = xyzList[i].Z;
                            }
                        }
                        #endregion

                        // A temporary text is made only to measure. Rotated π/2, its vertical
                        // extent is the caption's length.
                        tempText = new DBText 
                        { 
                            TextString = "Максимальные уклоны", 
                            Position = new Point3d(0, 0, 0), 
                            HorizontalMode = TextHorizontalMode.TextLeft, 
                            VerticalMode = TextVerticalMode.TextVerticalMid, 
                            AlignmentPoint = new Point3d(0, 0, 0), 
                            Height = 1.9 * _scale, 
                            Rotation = Math.PI / 2 
                        };

                        // Measured without adding the text to the database; it is disposed right
                        // after.
                        double textHeight = tempText.GeometricExtents.MaxPoint.Y - tempText.GeometricExtents.MinPoint.Y;
                        tempText.Dispose();

                        // Leaves room for the caption plus one text height. With a lowest point at
                        // 90, a caption extent of 20 and scale 1, the first datum row is at 68.1.
                        min = min - textHeight - 1.9 * _scale;

                        // FirstRightPoz and SaveX are not set here; DrawDatumSlopes sets its own
                        // values before anything reads them.
                        AnnotaionParamsM parameterSet = new AnnotaionParamsM() { Pos1 = Point2d.Origin, Pos2 = Point2d.Origin, Dp1 = Point3d.Origin, Dp2 = Point3d.Origin, Line1 = null, Offset = 0};

                        // Right-side elevation labels come first, so their first position is known
                        // when the left-side labels are placed.
                        DrawDatumSlopes(tr, btr, xyzList, datumStackListLayerName, ref tempText, sectionViewRb, min, ref parameterSet, out string datumLeftText);
                        // Lowers min by the elevation label row; DrawDatumRightSide then draws at
                        // the lowered elevation.
                        DrawDatumLeftSide(tr, btr, xyzList, datumStackListLayerName, sectionViewRb, ref min, ref parameterSet, ref datumLeftText);
                        // Draws the dimension lines and ticks on the row whose texts
                        // DrawDatumLeftSide has already placed.
                        DrawDatumRightSide(tr, btr, xyzList, datumStackListLayerName, sectionViewRb, min, ref parameterSet);
                    }

                    // Only a transaction this method started is committed here.
                    if (isNewTransaction)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Err($"{string.Format(FailedCreateDatumLevelAnnotatineDataMessage, ex.Message)}" + AppConstants.MESSAGE_BREAK);
            }
        }
        /// <summary>
        /// Draws the datum dimension row at elevation min: a tick at the leftmost point, then a
        /// horizontal line and right-end tick for each pair more than 0.01 apart. These Lines are
        /// stored in AnnotationTextM models.
        /// </summary>
        private void DrawDatumRightSide(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string datumStackListLayerName, ResultBuffer sectionViewRb, double min, ref AnnotaionParamsM parameterSet)
        {
            double x = parameterSet.X_World;
            double y = parameterSet.Y_World;
            Point2d pos1 = parameterSet.Pos1;
            Point2d pos2 = parameterSet.Pos2;
            Point3d point1 = parameterSet.Dp1;
            Point3d point2 = parameterSet.Dp2;
            Line line1 = parameterSet.Line1;
            double offset = parameterSet.Offset;

            // Needs a non-empty list, guaranteed by the caller's throw.
            _sectionView.FindXYAtOffsetAndElevation(xyzList[0].Offset, min, ref x, ref y);
            pos1 = new Point2d(x, y);
            pos2 = Point2d.Origin;

            point1 = new Point3d((pos1.X - 1.0f * _scale), (pos1.Y - 1 * _scale), 0);
            point2 = new Point3d((pos1.X + 1.0f * _scale), (pos1.Y + 1.0f * _scale), 0);


            Line polyLine = new Line(point1, point2);
            polyLine.Layer = datumStackListLayerName;
            polyLine.XData = sectionViewRb;
            line1 = polyLine;

            // A Line wrapped in AnnotationTextM; CreateAnnotationData appends only DBText from
            // this model type.
            AnnotationTextM annoLine = new AnnotationTextM();
            annoLine.AddRXObject(DATUM_LEFT_SIDE_KEY, line1);
            _sectionAnnotationList.Add(annoLine);

            btr.AppendEntity(line1);
            tr.AddNewlyCreatedDBObject(line1, true);

            // Same 0.01 threshold as the top band's dimension lines.
            for (int i = 0; i < xyzList.Count - 1; i++)
            {
                offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);

                if (offset <= 0.01)
                {
                    continue;
                }

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                pos1 = new Point2d(x, y);

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i + 1].Offset, min, ref x, ref y);
                pos2 = new Point2d(x, y);

                Line horPolyLine = new Line(new Point3d(pos1.X, pos1.Y, 0), new Point3d(pos2.X, pos2.Y, 0));
                horPolyLine.Layer = datumStackListLayerName;
                horPolyLine.XData = sectionViewRb;
                line1 = horPolyLine;

                annoLine = new AnnotationTextM();
                annoLine.AddRXObject(DATUM_LEFT_SIDE_KEY, line1);
                _sectionAnnotationList.Add(annoLine);

                btr.AppendEntity(line1);
                tr.AddNewlyCreatedDBObject(line1, true);

                // Diagonal tick at the segment's right end, 2 × scale each way.
                point1 = new Point3d((pos2.X - 1.0f * _scale), (pos2.Y - 1 * _scale), 0);
                point2 = new Point3d((pos2.X + 1.0f * _scale), (pos2.Y + 1.0f * _scale), 0);
                Line verPolyLine = new Line(point1, point2);
                verPolyLine.Layer = datumStackListLayerName;
                verPolyLine.XData = sectionViewRb;
                line1 = verPolyLine;

                annoLine = new AnnotationTextM();
                annoLine.AddRXObject(DATUM_FIRST_TICK_KEY, line1);
                _sectionAnnotationList.Add(annoLine);

                btr.AppendEntity(line1);
                tr.AddNewlyCreatedDBObject(line1, true);
            }

            // Written back for any later user of parameterSet.
            parameterSet.X_World = x;
            parameterSet.Y_World = y;
            parameterSet.Pos1 = pos1;
            parameterSet.Pos2 = pos2;
            parameterSet.Dp1 = point1;
            parameterSet.Dp2 = point2;
            parameterSet.Line1 = line1;
            parameterSet.Offset = offset;
        }
        /// <summary>
        /// First writes vertical elevation labels for points left of offset 0, as DrawTopRightSide
        /// does, staying left of the first right-side label. It then lowers min by 7.2 scaled units
        /// and writes the offset gap texts there. The lowered min goes back to the caller.
        /// </summary>
        private void DrawDatumLeftSide(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string datumStackListLayerName, ResultBuffer sectionViewRb, ref double min, ref AnnotaionParamsM parameterSet, ref string datumLeftText)
        {
            double x = parameterSet.X_World;
            double y = parameterSet.Y_World;
            Point2d pos1 = parameterSet.Pos1;
            Point2d pos2 = parameterSet.Pos2;
            Point3d point1 = parameterSet.Dp1;
            double offset = parameterSet.Offset;
            double firstRightPoz = parameterSet.FirstRightPoz;
            double saveX = parameterSet.SaveX;
            DBText oText = parameterSet.OText;

            _sectionView.FindXYAtOffsetAndElevation(xyzList[xyzList.Count - 1].Offset, min, ref x, ref y);
            pos1 = new Point2d(x, y);

            // Without a right-side label, the tracker starts 100 units right of the rightmost
            // point.
            saveX = pos1.X + 100;

            // FirstRightPoz comes from DrawDatumSlopes; -999999 means no right-side label was
            // placed.
            if (firstRightPoz != -999999) { saveX = firstRightPoz; }


            #region Первый цикл для подписей

            // From the point nearest offset 0 outward to the left, as in the top band.
            for (int i = xyzList.Count - 1; i >= 0; i--)
            {
                if (xyzList[i].Offset < 0)
                {
                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                    pos1 = new Point2d(x, y);
                    if (i > 0)
                    {
                        offset = Math.Abs(xyzList[i].Offset - xyzList[i - 1].Offset);
                    }

                    if (offset < 1.9 * _scale)
                    {
                        pos1 = pos1 + new Vector2d((2.3 * _scale), 0);
                    }

                    if (saveX - pos1.X < 1.9 * _scale)
                    {
                        pos1 = new Point2d((saveX - 2.3 * _scale), pos1.Y);
                    }

                    datumLeftText = xyzList[i].Z.ToString("0.#####");
                    DBText text 
                        = new DBText 
                        { 
                            TextString = datumLeftText,
                            Position = point1, 
                            HorizontalMode = TextHorizontalMode.TextLeft, 
                            VerticalMode = TextVerticalMode.TextVerticalMid, 
                            AlignmentPoint = new Point3d(pos1.X, pos1.Y, 0) 
                        };

                    text.Layer = datumStackListLayerName;
                    text.Height = 1.9 * _scale;
                    text.Rotation = Math.Atan(1) * 2; 
                    text.XData = sectionViewRb;
                    oText = text;

                    AnnotationTextM annoLine = new AnnotationTextM();
                    // Left-side datum elevation labels are stored under DATUM_RIGHT_SIDE_KEY.
                    annoLine.AddRXObject(DATUM_RIGHT_SIDE_KEY, oText);
                    _sectionAnnotationList.Add(annoLine);

                    btr.AppendEntity(oText);
                    tr.AddNewlyCreatedDBObject(oText, true);

                    saveX = pos1.X;
                }
            }

            #endregion

            // Steps down by 1.5s + 5.7s = 7.2 × scale; from 68.1 at scale 1 the dimension row is
            // at 60.9.
            min = min - (1.5 * _scale) - 1.9 * 3 * _scale;

            #region Проставление укпонов 
            // Offset gap texts for the datum dimension row, placed one scaled unit above it.
            for (int i = 0; i < xyzList.Count - 1; i++)
            {
                offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);

                // Here a gap of exactly 0.01 still gets a text; pairs are skipped only below 0.01.
                if (Math.Abs(offset) < 0.01)
                {
                    continue;
                }

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                pos1 = new Point2d(x, y);

                _sectionView.FindXYAtOffsetAndElevation(xyzList[i + 1].Offset, min, ref x, ref y);
                pos2 = new Point2d(x, y);

                point1 = new Point3d((pos1.X + pos2.X) * 0.5, pos1.Y + (1.0f * _scale), 0);

                DBText text 
                    = new DBText 
                    { 
                        TextString = offset.ToString("0.#####"), 
                        Position = point1, 
                        HorizontalMode = TextHorizontalMode.TextMid, 
                        VerticalMode = TextVerticalMode.TextBottom, 
                        AlignmentPoint = point1 
                    };

                text.Layer = datumStackListLayerName;
                text.Height = 1.9 * _scale;
                text.Rotation = 0; 
                text.XData = sectionViewRb;
                oText = text;

                // A text wider than its gap is lifted to 2.85 scaled units above the row. Unlike
                // the top band, this does not change the row spacing.
                if ((oText.GeometricExtents.MaxPoint.X - oText.GeometricExtents.MinPoint.X) > offset)
                {
                    point1 = new Point3d(((pos1.X + pos2.X) * 0.5), (pos1.Y + 1.9 * _scale + 1.9 * _scale * 0.5), 0);
                    oText.Position = point1;
                    oText.AlignmentPoint = point1;
                }

                AnnotationTextM annoLine = new AnnotationTextM();
                // Stored under DATUM_DIMENSION_TEXT_KEY.
                annoLine.AddRXObject(DATUM_DIMENSION_TEXT_KEY, oText);
                _sectionAnnotationList.Add(annoLine);

                btr.AppendEntity(oText);
                tr.AddNewlyCreatedDBObject(oText, true);
            }
            #endregion

            // The lowered min has already reached the caller through the ref parameter.
            parameterSet.X_World = x;
            parameterSet.Y_World = y;
            parameterSet.Pos1 = pos1;
            parameterSet.Pos2 = pos2;
            parameterSet.Dp1 = point1;
            parameterSet.Offset = offset;
            parameterSet.FirstRightPoz = firstRightPoz;
            parameterSet.SaveX = saveX;
            parameterSet.OText = oText;
        }
        /// <summary>
        /// Writes vertical elevation labels for points at offset 0 or to their right on the datum
        /// row, spaced as in DrawTopSlopes. It records the first label's X in FirstRightPoz.
        /// tickText gets the last label's text, or stays empty when no such point exists.
        /// </summary>
        private void DrawDatumSlopes(Transaction tr, BlockTableRecord btr, List<XYZM> xyzList, string datumStackListLayerName, ref DBText tempText, ResultBuffer sectionViewRb, double min, ref AnnotaionParamsM parameterSet, out string tickText)
        {
            Point2d pos1 = parameterSet.Pos1;
            double offset = parameterSet.Offset;
            Point3d point1 = parameterSet.Dp1;
            // Starts fresh, ignoring any FirstRightPoz carried in.
            double firstRightPoz = -999999;
            // Pos1 arrives as the origin from the caller, so the tracker starts at X = -100.
            double saveX = pos1.X - 100;
            double x = double.MinValue;
            double y = double.MinValue;
            tickText = string.Empty;

            for (int i = 0; i < xyzList.Count; i++)
            {
                if (xyzList[i].Offset >= 0)
                {
                    _sectionView.FindXYAtOffsetAndElevation(xyzList[i].Offset, min, ref x, ref y);
                    pos1 = new Point2d(x, y);

                    if (i < (xyzList.Count - 1))
                    {
                        offset = Math.Abs(xyzList[i].Offset - xyzList[i + 1].Offset);
                    }

                    if (offset < 1.9 * _scale)
                    {
                        pos1 = pos1 + new Vector2d((-1) * (2.3 * _scale), 0);
                    }

                    if (pos1.X - saveX < 1.9 * _scale)
                    {
                        pos1 = new Point2d((saveX + (2.3 * _scale)), pos1.Y);
                    }

                    tickText = xyzList[i].Z.ToString("0.#####");
                    // Each label replaces the object tempText refers to; the caller's variable
                    // ends up holding the last label.
                    tempText = new DBText 
                    { 
                        TextString = tickText,
                        Position = point1, 
                        HorizontalMode = TextHorizontalMode.TextLeft, 
                        VerticalMode = TextVerticalMode.TextVerticalMid, 
                        AlignmentPoint = new Point3d(pos1.X, pos1.Y, 0)
                    };

                    tempText.Layer = datumStackListLayerName;
                    tempText.Height = 1.9 * _scale;
                    tempText.Rotation = Math.Atan(1) * 2; 
                    tempText.XData = sectionViewRb;

                    AnnotationTextM annoLine = new AnnotationTextM();
                    annoLine.AddRXObject(DATUM_SECOND_TICK_KEY, tempText);
                    _sectionAnnotationList.Add(annoLine);

                    btr.AppendEntity(tempText);
                    tr.AddNewlyCreatedDBObject(tempText, true);

                    saveX = pos1.X;

                    if (firstRightPoz == -999999) { firstRightPoz = saveX; }
                }
            }

            // x and y remain double.MinValue when no point is at or right of offset 0.
            parameterSet.Pos1 = pos1;
            parameterSet.Offset = offset;
            parameterSet.Dp1 = point1;
            parameterSet.OText = tempText;
            parameterSet.FirstRightPoz = firstRightPoz;
            parameterSet.SaveX = saveX;
            parameterSet.X_World = x;
            parameterSet.Y_World = y;
        }
        /// <summary>
        /// Регистрирует новые Xdata для отслеживания строительных объектов
        /// </summary>
        /// <param name="cname"></param>
        public void WriteRegApp(string cname)
        {
            // The name must be in the RegAppTable before XData using it is saved with an entity.
            // A transaction of the caller's, handed back here, is left for the caller to end.
            Transaction transaction = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);
            // Disposes the transaction only when it was started here; using on null does nothing.
            using (isNewTransaction ? transaction : null)
            {
                RegAppTable tab =
                    transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as RegAppTable;
                // Adds the name only once; a name already registered is left as is.
                if (!tab.Has(cname))
                {
                    tab.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = cname;
                    tab.Add(ratr);
                    // The table returns to read mode once the record is added. The record is then
                    // registered with the transaction so it is committed with it.
                    tab.DowngradeOpen();
                    transaction.AddNewlyCreatedDBObject(ratr, true);
                }
                if (isNewTransaction)
                {
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Adds the point pair only when XYZM.CreatemXYZ returns an object; a null result is
        /// dropped. XYZM.CreatemXYZ also receives the list being built.
        /// </summary>
        private void RegMXYZArray(Point3d pt, Point3d ptLocal, ref List<XYZM> localxyzlist)
        { 
            XYZM xyzm = XYZM.CreatemXYZ(pt, ptLocal, localxyzlist);
            if (xyzm != null) 
            { 
                localxyzlist.Add(xyzm);
            }
        }
        /// <summary>
        /// True when any of the link's corridor codes equals sCode, ignoring case. False for a link
        /// with no codes. The link passed by ref is not changed.
        /// </summary>
        public bool IsCorridoeExist(ref CalculatedLink oLink1, string sCode)
        {
            bool functionReturnValue = false;
            for (int n = 0; n <= oLink1.CorridorCodes.Count - 1; n++)
            {
                if (oLink1.CorridorCodes[n].ToUpper() == sCode.ToUpper())
                {
                    functionReturnValue = true;
                    break;
                }
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Находит объект "Коридор" по его объекту "СекцияКоридора"
        /// </summary>
        /// <param name="corridorSectionId"></param>
        /// <returns></returns>
        private Corridor CollectCorridorSection(ObjectId corridorSectionId)
        {
            // Returns null when the id does not open as a CorridorSection or the section has no
            // corridor. Both outcomes make the caller skip the section.
            Corridor corridor = null;
            using (Transaction tr = _c3DDataAccess.StartTransaction(out _, false))
            {
                CorridorSection? corridorSection = tr.GetObject(corridorSectionId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as CorridorSection;

                if (corridorSection == null)
                {
                    return corridor;
                }

                // ObjectId.Null means the section is not tied to a corridor.
                ObjectId corrId = corridorSection.GetCorridor();
                if (corrId == ObjectId.Null)
                {
                    return corridor;
                }

                corridor = tr.GetObject(corrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Corridor;
            }

            return corridor;
        }
        /// <summary>
        ///  Находит оси, которые принадлежат сэмплу
        /// </summary>
        /// <param name="sampleLine"></param>
        /// <returns></returns>
        private Alignment CollectSampleLineSectionAlignment(out SampleLine sampleLine)
        {
            // Opens the section view's sample line and finds the alignment whose sample line
            // groups include it. The sample line is passed out even when no alignment is found.
            Alignment alignment = null;
            sampleLine = null;

            try
            {

                using (Transaction tr = _c3DDataAccess.StartTransaction(out _, false))
                {
                    sampleLine = tr.GetObject(_sectionView.SampleLineId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as SampleLine;

                    if (sampleLine == null)
                    {
                        // Logged at debug level only; the caller then stops without drawing.
                        log.Dbg($"{string.Format(FailedGetSampleLIneBySLIDMessage, _sectionView.SampleLineId)}" + AppConstants.MESSAGE_BREAK);
                        return alignment;
                    }

                    // Runs while this transaction is open, which the ObjectId.GetObject calls
                    // inside depend on.
                    alignment = FindSampleLineAlignment(sampleLine);
                }
            }
            catch (Exception ex)
            {
                // Also catches the exception FindSampleLineAlignment rethrows, so that failure is
                // logged twice and the method returns null.
                log.Err($"{string.Format(FailedCollectSampleLineAlignmentMessage, sampleLine.Name, ex.Message)}" + AppConstants.MESSAGE_BREAK);
            }

            return alignment;
        }
        /// <summary>
        /// Получаем ось, составную часть которой является SampleLine
        /// </summary>
        /// <param name="sampleLine"></param>
        /// <returns></returns>
        private Alignment FindSampleLineAlignment(SampleLine sampleLine)
        {
            try
            {
                // Scans every alignment in hostDb's civil document.
                foreach (ObjectId alignmentId in CivilDocument.GetCivilDocument(hostDb).GetAlignmentIds())
                {
                    // ObjectId.GetObject opens through the database's top transaction, here the
                    // one opened by the caller.
                    Alignment alignment = alignmentId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Alignment;

                    if (alignment != null)
                    {
                        // The first alignment whose sample line groups include this sample line's
                        // group is returned.
                        if (alignment.GetSampleLineGroupIds().IndexOf(sampleLine.GroupId) >= 0)
                        {
                            return alignment;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Err($"{string.Format(FailedCollectSampleLineAlignmentMessage, sampleLine.Name, ex.Message)}" + AppConstants.MESSAGE_BREAK);
                // Logged, then wrapped and rethrown to the caller's catch.
                throw new Exception("FindSampleLineAlignmen faiked:" + string.Format(FailedCollectSampleLineAlignmentMessage, sampleLine.Name, ex.Message));              
            }

            // No alignment owns the group.
            return null;
        }
        /// <summary>
        /// Returns the id of the arrow block, adding it to the block table the first time. Any
        /// failure returns ObjectId.Null, which makes DrawMaxSlopesLabelBlocks draw nothing.
        /// </summary>
        private ObjectId GetWhiteCircleBlockObjId()
        {
            ObjectId blkId = ObjectId.Null;
            try
            {
                // A transaction of the caller's, handed back here, is left for the caller to end.
                Transaction tr = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);
                using (isNewTransaction ? tr : null)
                {
                    BlockTable bt = tr.GetObject(_c3DDataAccess.GetActiveDocBlockTableId(), Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as BlockTable;
                    // A new record object is built on every call, but it is added to the table
                    // only when the name is missing.
                    BlockTableRecord btrWhiteTriangle = new BlockTableRecord();
                    btrWhiteTriangle.Name = "White_Вut_Triangle";
                    btrWhiteTriangle.Origin = new Point3d(0, 0, 0);
                    btrWhiteTriangle.Units = UnitsValue.Undefined;
                    btrWhiteTriangle.Annotative = AnnotativeStates.True;
                    // The same name string is used for the lookup, the creation and the fetch
                    // below, so these must stay identical.
                    if (!bt.Has("White_Вut_Triangle"))
                    {
                        bt.UpgradeOpen();
                        bt.Add(btrWhiteTriangle);
                        bt.DowngradeOpen();

                        // An open polyline: a shaft from (-5,0) to (5,0), then the two arrowhead
                        // strokes back from (5,0). The head is at +X, which the rotation in
                        // DrawMaxSlopesLabelBlocks relies on.
                        Point3dCollection points = new Point3dCollection();
                        points.Add(new Point3d(-5, 0, 0));
                        points.Add(new Point3d(5, 0, 0));
                        points.Add(new Point3d(2.4789000, 0.4445000, 0));
                        points.Add(new Point3d(5, 0, 0));
                        points.Add(new Point3d(2.4789000, -0.4445000, 0));

                        // Constant width 0 and an open shape; the entity sits on layer "0".
                        Polyline2d plReal = new Polyline2d(Poly2dType.SimplePoly, points, 0, false, 0, 0, null) 
                        { 
                            Layer = "0"
                        };

                        btrWhiteTriangle.AppendEntity(plReal);
                        tr.AddNewlyCreatedDBObject(plReal, true);
                        // Both the polyline and the new block record are registered so they are
                        // committed with the transaction.
                        tr.AddNewlyCreatedDBObject(btrWhiteTriangle, true);
                        blkId = btrWhiteTriangle.ObjectId;
                    }
                    else
                    {
                        // The block already exists; its id is reused.
                        blkId = bt["White_Вut_Triangle"];
                    }
                    if (isNewTransaction)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including from opening the block table, results in ObjectId.Null.
                blkId = ObjectId.Null;
            }

            return blkId;
        }
        #endregion
    }
}
