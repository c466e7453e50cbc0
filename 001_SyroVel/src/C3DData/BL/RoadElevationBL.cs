/*
 * Builds elevation labels for Civil 3D corridors and keeps the dialog's view model in step with
 * the drawing and a saved settings file. The public Get and Update methods fill the view model
 * with corridors, their alignments, sample line groups and point codes, then copy saved selections
 * and styles onto it. CreateRoadElevation intersects each corridor baseline with the sample lines
 * of the chosen group and fixes a station for each crossing. It then collects the calculated
 * corridor points whose codes are selected and places one rotated TEXT per point in model space.
 * Each text carries xdata holding a registered application name and the corridor name, which is
 * how ErasePreviousXrecords finds the texts of an earlier run for the same corridor. Transactions
 * come from the shared data-access service, and each step commits only a transaction it started
 * itself.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using SyroVel.Core.MVVM;
using SyroVel.Models;
using SyroVel.PL.Models;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using MIConvexHull;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyroVel.C3DData.BL
{
    #region RoadElevation
    /// <summary>
    /// Works on the active document and the view model passed in. Most methods read or write
    /// _vm.Settings, _vm.TextStylesColl or _vm.SelectedTextStyle instead of returning values, so
    /// the dialog sees their results directly.
    /// </summary>
    public class RoadElevationBL
    {
        #region const
        /// <summary>
        /// Prefix for the names of the temporary sample line groups and sample lines. A new Guid is
        /// appended at each use, so names differ from one call to the next.
        /// </summary>
        private const string COMMAND_NAME = $"LorriTo Civil3DIL Road Elevation, version: {{0}}\n";
        /// <summary>
        /// Application name that is registered in the RegAppTable and written as the first xdata
        /// item of every label. ErasePreviousXrecords matches on it, so if the value changes, texts
        /// written under the old name are no longer found or erased.
        /// </summary>
        private const string REG_APP_NAME = "Civil3DIL RoadElevation";
        private const string XDATA_TAG = "Civil3DIL RoadElevation";
        private const string EXCEPTION_MESSAGE = "Failed to operate the road elevation command.\n";
        #endregion
        #region private fields
        /// <summary>
        /// Shared with the dialog. The corridor list, point settings and text styles it holds are
        /// both read and changed by this class.
        /// </summary>
        private readonly RoadElevationVM _vm;
        /// <summary>
        /// Settings file read by UpdateCorridorsByAppSettings. When no file exists at this path,
        /// the corridor selections are left as they are.
        /// </summary>
        private readonly string settingPath; 
        /// <summary>
        /// Used only to select the TEXT entities that may be erased before a new run.
        /// </summary>
        private readonly Editor editor;
        private readonly Database database;
        private readonly CivilDocument civilDocument;
        /// <summary>
        /// Services are resolved when the object is built. c3dDataAccess supplies the transactions
        /// that the methods below nest inside one another.
        /// </summary>
        private readonly IDataIOService dataIOService = App.GetService<IDataIOService>();
        private readonly IC3DDataAccess c3dDataAccess = App.GetService<IC3DDataAccess>();
        private readonly ILogService logService = App.GetService<ILogService>();
        #endregion
        public RoadElevationBL(RoadElevationVM vm,string cmdSettingFilePath, Editor ed) {
            _vm = vm;
            settingPath = cmdSettingFilePath;
            editor = ed;
            database = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            civilDocument = CivilApplication.ActiveDocument;
        }

        #region private methods
        /// <summary>
        /// Builds the dialog model of one corridor. For each baseline it records the baseline's
        /// alignment and that alignment's sample line groups. It also gathers every distinct point
        /// code used by the applied subassemblies, compared without regard to case. A baseline that
        /// throws is skipped, and the rest are still read.
        /// </summary>
        private CorridorM GetCorridorModel(Corridor crr)
        {
            // The layer name joins the prefix and the corridor name: with prefix "RE" and corridor
            // "Main" it becomes "RE-Main". DrawText puts every label of this corridor on that
            // layer.
            CorridorM crrM = new CorridorM() {
                AutocadId = crr.Id,
                Name = crr.Name,
                IsSelected = false,
                LayerName = $"{_vm.LayerPrefix}-{crr.Name}"
            };
            // Each baseline contributes at most one AlignmentM. A corridor with two baselines on
            // different alignments gives two entries.
            foreach (Autodesk.Civil.DatabaseServices.Baseline baseline in crr.Baselines)
            {
                try
                {
                    Autodesk.AutoCAD.DatabaseServices.ObjectId alignmentId = baseline.AlignmentId;

                    // Baselines with no alignment, or whose id does not open as an Alignment, are
                    // passed over without adding anything.
                    if (alignmentId == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                        continue;

                    if (alignmentId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not Alignment al)
                        continue;

                    AlignmentM am = new AlignmentM()
                    {
                        Name = al.Name,
                        AutocadId = alignmentId
                    };

                    // Only groups that open as SampleLineGroup and have a non-empty name are
                    // offered in the dialog.
                    ObjectIdCollection sampleLinegGroupIds = al.GetSampleLineGroupIds();
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId item in sampleLinegGroupIds)
                    {
                        if (item == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null) 
                            continue;

                        if (item.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not SampleLineGroup slg)
                            continue;

                        SampleLineGroupM slgm = new SampleLineGroupM()
                        {
                            AutocadId = item,
                            Name = slg.Name
                        };
                        if (slgm != null)
                            if (!string.IsNullOrEmpty(slgm.Name))
                                am.SampleLineGroupColl.Add(slgm);
                    }


                    // Walks regions, then applied assemblies, then subassemblies, then calculated
                    // points. Every corridor code met on the way becomes a selectable point in
                    // SubAssemblyPointsColl.
                    foreach (BaselineRegion cbr in baseline.BaselineRegions)
                    {
                        foreach (AppliedAssembly item in cbr.AppliedAssemblies)
                        {
                            foreach (AppliedSubassembly appliedSubassembly in item.GetAppliedSubassemblies())
                            {
                                foreach (CalculatedPoint point in appliedSubassembly.Points)
                                {
                                    foreach (string code in point.CorridorCodes)
                                    {
                                        // The generic intersection code is stored under a name
                                        // made from the subassembly's BoxID parameter. This lets
                                        // intersection points of different boxes be chosen one by
                                        // one.
                                        if (code == "$INTERSECTION_POINT$")
                                        {
                                            string updatedCode = GetSubAssemblyPointName(appliedSubassembly);
                                            // The check ignores case, so "ETW" and "etw" count as
                                            // one entry. The first spelling met is the one kept.
                                            var foundCount = crrM.SubAssemblyPointsColl.Where(x => string.Compare(x.Code, updatedCode, true) == 0).Count();
                                            if (foundCount == 0)
                                            {
                                                SubAssemblyPointM newPoint = new SubAssemblyPointM()
                                                {
                                                    Code = updatedCode,
                                                    IsSelected = false,
                                                    TextOffset = 0,
                                                    TextColor = new ColorM(System.Drawing.Color.DarkGray)
                                                };
                                                // New points start unselected, with zero text offset
                                                // and dark gray text. UpdatePointsByAppSettings
                                                // later overwrites these from the saved global
                                                // settings.
                                                crrM.SubAssemblyPointsColl.Add(newPoint);
                                            }
                                        }
                                        else
                                        {
                                            var fnd = crrM.SubAssemblyPointsColl.Where(x => string.Compare(x.Code, code, true) == 0).Count();
                                            if (fnd == 0)
                                            {
                                                SubAssemblyPointM newPoint = new SubAssemblyPointM()
                                                {
                                                    Code = code,
                                                    IsSelected = false,
                                                    TextOffset = 0,
                                                    TextColor = new ColorM(System.Drawing.Color.DarkGray)
                                                };
                                                crrM.SubAssemblyPointsColl.Add(newPoint);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The alignment is added only after the code scan finishes. If the scan
                    // throws, this baseline's alignment is dropped, while codes already added to
                    // the corridor stay.
                    if (am != null)
                        if (!string.IsNullOrEmpty(am.Name))
                            crrM.AlignmentsColl.Add(am);
                    
                }
                catch (Exception)
                {
                    continue;//do not return here for getting the rest of the alignment(s) collection
                }
            }
            return crrM;
        }
        /// <summary>
        /// Gives the intersection code its name for one applied subassembly. With a BoxID parameter
        /// of 7 the result is "$INTERSECTION_POINT$_7". Without a BoxID parameter it is
        /// "$INTERSECTION_POINT$" unchanged.
        /// </summary>
        private string GetSubAssemblyPointName(AppliedSubassembly asmbly)
        {
            string result = string.Empty;
            string result1 = "$INTERSECTION_POINT$";
            IEnumerable<IAppliedSubassemblyParam> pars = asmbly.Parameters.Where(pn => pn.KeyName == "BoxID");
            if (pars.Count() > 0)
            {
                // If several parameters share the key, only the first is used, and its value is
                // turned into text with ToString.
                string parVal = (pars.First().ValueAsObject).ToString();
                result = result1 + "_" + parVal;
            }
            else
                result = result1;
            return result;
        }
        /// <summary>
        /// Restores which corridors were selected, using the saved settings file. It only updates
        /// corridors already in _vm.Settings.CorridorsColl, so it has to run after GetDocCorridors.
        /// Saved corridors that are no longer in the drawing are ignored.
        /// </summary>
        public void UpdateCorridorsByAppSettings()
        {
            if (File.Exists(settingPath))
            {
                RoadElevationSettingsM roadElevationSettingM = dataIOService.Read<RoadElevationSettingsM>(settingPath);
                IEnumerable<CorridorM> crrList = roadElevationSettingM.CorridorsColl;
                foreach (CorridorM item in crrList)
                {
                    for (int i = 0; i < _vm.Settings.CorridorsColl.Count; i++)
                    {
                        // The name comparison here is case-sensitive, unlike the code comparisons
                        // elsewhere. The loop stops at the first corridor whose name matches.
                        if (string.Compare(_vm.Settings.CorridorsColl[i].Name, item.Name) == 0)
                        {
                            _vm.Settings.CorridorsColl[i].IsSelected = item.IsSelected;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies the global per-code settings (selection, text offset, colors) onto every
        /// corridor's points of the same code. The code match ignores case. Points whose code has
        /// no global entry keep their current values.
        /// </summary>
        public void UpdatePointsByAppSettings()
        {
            foreach (CorridorM corridormItem in _vm.Settings.CorridorsColl) 
            {
                foreach (SubAssemblyPointM subAssemblyPoint in corridormItem.SubAssemblyPointsColl)
                {
                    IEnumerable<SubAssemblyPointM> foundPoints = _vm.Settings.SubAssemblyPointsColl.Where(x => string.Compare(x.Code, subAssemblyPoint.Code, true) == 0);
                    if(foundPoints.Count() > 0) 
                    {
                        SubAssemblyPointM foundPoint = foundPoints.First();
                        subAssemblyPoint.IsOverrideColor = foundPoint.IsOverrideColor;
                        subAssemblyPoint.IsSelected = foundPoint.IsSelected;
                        subAssemblyPoint.TextOffset = foundPoint.TextOffset;
                        subAssemblyPoint.TextColor = foundPoint.TextColor;
                        subAssemblyPoint.Color = foundPoint.Color;
                    }
                }
            }
        }
     
        /// <summary>
        /// Puts labels on the targets of one corridor, one baseline group at a time, inside a
        /// single transaction. A target whose processing throws is skipped, and the remaining
        /// targets are still labelled.
        /// </summary>
        private void WritePlotPoints(CorridorM crr, List<RoadElevationIntersectPointM> targets, ResultBuffer resultBuffer, TextStyleM txtStyle, string SelectedPointPrecision)
        {
            var groupByBasePoints = targets.GroupBy(x => x.OnBaseLine).Select(r => r);
            using (var tr = c3dDataAccess.GetTransaction(out bool isSelfTransaction, true))
            {
                foreach (var basePointItem in groupByBasePoints)
                {
                    foreach (var target in basePointItem)
                    {
                        try
                        {
                            // The order matters. The first call fills target.PlotPointsColl. The
                            // second replaces each point's X, Y and Angle with the offset text
                            // position. The third draws the texts from those values.
                            SetAppliedAssemblyAppliedSubassembly(crr, target);
                            CalculatePlotPointAngleProperty(target);
                            CreateRoadElevationText(target, resultBuffer, txtStyle, crr, SelectedPointPrecision);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
                // The transaction is committed only when it was started here; otherwise it belongs
                // to the caller.
                if (isSelfTransaction)
                    tr.Commit();
            }
        }
        /// <summary>
        /// Writes one text per plot point. The elevation is shown in the chosen format: a
        /// precision of "0.00" gives the format "{0:0.00}", so 12.3456 becomes "12.35".
        /// </summary>
        private void CreateRoadElevationText(RoadElevationIntersectPointM target, ResultBuffer resultBuffer, TextStyleM txtStyle, CorridorM crr, string SelectedPointPrecision)
        {
            // The alignment of the baseline is opened for read once for each plot point; its
            // return value is not kept.
            foreach (RoadElevationPlotPointM plotPoint in target.PlotPointsColl)
            {
                Point3d loc = new Point3d(plotPoint.X, plotPoint.Y, 0);
                ((Autodesk.Civil.DatabaseServices.BaseBaseline)target.OnBaseLine).AlignmentId.GetObject(OpenMode.ForRead);

                var valueFormat = $"{{0:{SelectedPointPrecision}}}";
                string formattedValue;
                // double.MaxValue is the marker FindOutPoint sets when no assembly lies at the
                // exact station and approximate values are switched off. Such points are labelled
                // "*" in place of a number.
                if (plotPoint.Z == double.MaxValue)
                    formattedValue = string.Format("{0}", "*");
                else
                    formattedValue = string.Format(valueFormat, plotPoint.Z);

                this.DrawText(loc, plotPoint, formattedValue, resultBuffer, txtStyle, crr);
            }
        }
        /// <summary>
        /// Creates one DBText at the plot point and appends it to model space. The text gets the
        /// chosen style, a height scaled by the drawing scale, the plot point's rotation, the
        /// corridor xdata and layer, and an optional ACI color.
        /// </summary>
        private void DrawText(Point3d loc, RoadElevationPlotPointM plotPoint, string formattedValue, ResultBuffer resultBuffer, TextStyleM txtStyle, CorridorM crr) 
        {
            double rotationAngle = plotPoint.Angle;
            ResultBuffer rb = resultBuffer;
            // The Civil 3D drawing scale, which multiplies the text height.
            // CalculatePlotPointAngleProperty uses the same value to scale the text offset.
            double sc = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
            
            Point3d ptPoint3d = loc;
            // Position and AlignmentPoint are set to the same point. With a justification other
            // than the default, AutoCAD places the text by AlignmentPoint.
            DBText text = new DBText()
            {
                TextStyleId = txtStyle.AutocadId,
                TextString = formattedValue,
                Position = ptPoint3d,
                HorizontalMode = TextHorizontalMode.TextMid,
                VerticalMode = TextVerticalMode.TextBottom,
                AlignmentPoint = ptPoint3d
            };
            // A style with no fixed height reports 0. It is replaced by 1 on the shared style
            // model itself, so later texts in the run also use 1.
            if (txtStyle.TextSize == 0)
            {
                txtStyle.TextSize = 1;
            }
            // Example: a TextSize of 2.5 with a drawing scale of 100 gives a text height of 250
            // drawing units.
            text.Height = txtStyle.TextSize * sc;
            text.Rotation = rotationAngle;
            try
            {
                // AutoCAD rejects xdata whose application name is not in the RegAppTable, which is
                // why CreateRoadElevation calls WriteRegApp first. If the assignment fails, the
                // error is logged and the text is still drawn, but without xdata, so later runs
                // will not erase it.
                text.XData = rb;
            }
            catch (Exception ex)
            {
                this.logService.Err($"Error occured when assigned xdata to text: {ex.Message}\n");
            }

            this.c3dDataAccess.GetOrCreateLayer(crr.LayerName);
            text.Layer = crr.LayerName;

            // Without an override the text keeps its default color. With an override, the plot
            // point's ACI index is applied.
            if (plotPoint.IsOverrideColor)
            {
                text.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)plotPoint.AcadColor.ColorIndex);
            }

            // The text is added through a transaction started for this one entity.
            AddToModalSpace(text);
            text.Dispose();
        }       
        /// <summary>
        /// Places each plot point's label beside the alignment. The point's offset from the
        /// baseline is moved by its scaled text offset. The alignment then returns X, Y and a
        /// direction at the target's station and that offset.
        /// </summary>
        private void CalculatePlotPointAngleProperty(RoadElevationIntersectPointM target) 
        {
            double scale = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
            
            foreach (RoadElevationPlotPointM plotPoint in target.PlotPointsColl)
            {
                // This is π/2 (Atan(1) is π/4). It is only a starting value, because PointLocation
                // overwrites it through ref.
                double angleAt = Math.Atan(1) * 2;
                // Example: a plot point 7.5 from the baseline with a text offset of 2 and a
                // drawing scale of 1 gets a final offset of 9.5.
                var codeOffset = plotPoint.CodeOffset * scale;
                var finalOffset = plotPoint.Offset + codeOffset;

                double outX = -1, outY = -1;
                var al = ((Autodesk.Civil.DatabaseServices.BaseBaseline)target.OnBaseLine).AlignmentId.GetObject(OpenMode.ForRead) as Alignment;

                // The station is OnTempAlignmentStation, set earlier in GenerateSampleLine. Every
                // plot point of a target shares that station and differs only in offset.
                al.PointLocation(target.OnTempAlignmentStation, finalOffset, 0, ref outX, ref outY, ref angleAt);

                // The direction from the alignment is turned into the text rotation.
                angleAt = InvertAngle(angleAt);
                plotPoint.Angle = angleAt;
                plotPoint.X = outX;
                plotPoint.Y = outY;
            }
        }
        /// <summary>
        /// Returns 5π/2 − a, then adds π when the result lies strictly between π/2 and 3π/2.
        /// Example: a = 4 gives 7.854 − 4 = 3.854, which is in range, so π is added, giving 6.996.
        /// a = 0 gives 5π/2, which is out of range and is returned as is. Results are not reduced
        /// to [0, 2π).
        /// </summary>
        private double InvertAngle(double angleAt)
        {
            angleAt = Math.Atan(1) * 8 - (angleAt - Math.Atan(1) * 2);
            // Math.Atan(1) multiplied by 2, 4, 6 and 8 gives π/2, π, 3π/2 and 2π. Both ends of the
            // range are excluded.
            if (angleAt > Math.Atan(1) * 2 && angleAt < Math.Atan(1) * 6)
                angleAt += Math.Atan(1) * 4;
            return angleAt;
        }

        /// <summary>
        /// Fills target.PlotPointsColl from the applied assembly at, or nearest to, the target's
        /// station. A plot point equal to one already stored is skipped. Failures in any single
        /// subassembly or point are logged, and the loop goes on.
        /// </summary>
        private void SetAppliedAssemblyAppliedSubassembly(CorridorM crr, RoadElevationIntersectPointM target)
        {
            bool isAppliedAssemblyFound = false;
            // These lists receive the neighbouring assemblies and stations when no assembly is
            // found exactly at the station. They are not read again in this method.
            List<AppliedAssembly> tempAppliedAssembly = new List<AppliedAssembly>();
            List<double> tempAppliedAssemblyStations = new List<double>();

            // The assembly is looked up once for each target. isAppliedAssemblyFound is set by
            // that lookup before any point is examined, and it then decides how FindOutPoint
            // treats each point.
            foreach (AppliedSubassembly? appliedSubassembly in GetAppliedSubassembly(target, ref isAppliedAssemblyFound, tempAppliedAssembly, tempAppliedAssemblyStations).GetAppliedSubassemblies().ToList())
            {
                if (appliedSubassembly is null)
                    continue;

                try
                {
                    List<RoadElevationPlotPointM> plotPoints = GetPlotPoints(crr, appliedSubassembly, target);
                    try
                    {
                        foreach (RoadElevationPlotPointM plotPoint in plotPoints)
                        {
                            try
                            {
                                // Two subassemblies, or both passes of GetPlotPoints, can yield
                                // the same point. The equality check keeps one label per position
                                // and code.
                                if (!IsPlotPointExisting(target, plotPoint))
                                    FindOutPoint(target, plotPoint, isAppliedAssemblyFound);
                            }
                            catch (Exception ex)
                            {
                                this.logService.Inf($"Exception occured when adding plot point: {ex.Message}\n");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logService.Err($"{ex.Message}\n");
                    }
                }
                catch (Exception ex)
                {
                    this.logService.Err($"{ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Turns one applied subassembly into plot points for the codes the user selected on this
        /// corridor. It makes two passes over the codes: first the subassembly definition's points,
        /// then the calculated points' corridor codes. Each code is looked up among the selected
        /// points, and matching calculated points become plot points, so the same point may be
        /// produced more than once.
        /// </summary>
        private List<RoadElevationPlotPointM> GetPlotPoints(CorridorM crr, AppliedSubassembly appliedSubassembly, RoadElevationIntersectPointM target)
        {
            List<RoadElevationPlotPointM> plotPoints = new List<RoadElevationPlotPointM>();
            // Only points marked IsSelected on this corridor take part. With none selected, the
            // method returns an empty list.
            List<SubAssemblyPointM> selectedPoints = GetTargetCollection(crr);
            // The BoxID-based name of the intersection code, such as "$INTERSECTION_POINT$_7". It
            // is compared with the selected point codes built the same way in GetCorridorModel.
            string pointName = GetSubAssemblyPointName(appliedSubassembly);

            Subassembly? subassembly = appliedSubassembly.SubassemblyId.GetObject(OpenMode.ForRead) as Subassembly;
            if (subassembly is null)
                return plotPoints;

            try
            {
                foreach (Autodesk.Civil.DatabaseServices.Point asmPoint in subassembly.Points)
                {
                    try
                    {
                        foreach (string asmcode in asmPoint.Codes)
                        {
                            // This if has no braces, so it controls only the foreach below it. The
                            // link lookup that follows runs for every code, the intersection code
                            // included.
                            if (asmcode == "$INTERSECTION_POINT$")
                            foreach (SubAssemblyPointM pt in GetTargetCollection(selectedPoints, pointName))
                            {
                                try
                                {
                                    // The matched selected point supplies the text offset and
                                    // color, while asmcode (the plain intersection code) decides
                                    // which calculated points qualify.
                                    this.WriteTargetPoint(appliedSubassembly.Points.ToList(), pt, asmcode, target, plotPoints);
                                }
                                catch (Exception ex)
                                {
                                    logService.Err($"{ex.Message}\n");
                                }
                            }
                            // Selected points whose code equals this code, ignoring case. The
                            // calculated points of every link are then checked for the code.
                            var targetinputPoints = GetTargetCollection(selectedPoints, asmcode);
                            foreach (CalculatedLink asmLinks in appliedSubassembly.Links.ToList())
                            {
                                foreach (SubAssemblyPointM inputPoint in targetinputPoints)
                                {
                                    try
                                    {
                                        this.WriteTargetLink(asmLinks.CalculatedPoints.ToList(), inputPoint, asmcode, target, plotPoints);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.logService.Err($"{ex.Message}\n");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logService.Err($"{ex.Message}\n");
                    }
                }


                // The second pass reads codes from the calculated points, which can differ from
                // the definition's codes. The handling of each code is the same as in the first
                // pass.
                foreach (CalculatedPoint asmPoint in appliedSubassembly.Points)
                {
                    try
                    {
                        foreach (string asmcode in ((Autodesk.Civil.DatabaseServices.CalculatedSubentity)asmPoint).CorridorCodes)
                        {
                            if (asmcode == "$INTERSECTION_POINT$")
                            foreach (SubAssemblyPointM pt in GetTargetCollection(selectedPoints, pointName))
                            {
                                try
                                {
                                    this.WriteTargetPoint(appliedSubassembly.Points.ToList(), pt, asmcode, target, plotPoints);
                                }
                                catch (Exception ex)
                                {
                                    logService.Err($"{ex.Message}\n");
                                }
                            }
                            var targetinputPoints = GetTargetCollection(selectedPoints, asmcode);
                            foreach (CalculatedLink asmLinks in appliedSubassembly.Links.ToList())
                            {
                                foreach (SubAssemblyPointM inputPoint in targetinputPoints)
                                {
                                    try
                                    {
                                        this.WriteTargetLink(asmLinks.CalculatedPoints.ToList(), inputPoint, asmcode, target, plotPoints);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.logService.Err($"{ex.Message}\n");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.Err($"{ex.Message}\n");
                    }
                }
            }
            catch (Exception ex)
            {
                logService.Err($"{ex.Message}\n");
            }
            return plotPoints;
        }

        /// <summary>
        /// Offers every calculated point of one link to TargetPointCondition. A point that throws
        /// is logged and skipped.
        /// </summary>
        private void WriteTargetLink(List<CalculatedPoint> calcptsToLink, SubAssemblyPointM p, string code, RoadElevationIntersectPointM t, List<RoadElevationPlotPointM> pts)
        {
            foreach (CalculatedPoint calcPt in calcptsToLink)
            {
                try
                {
                    TargetPointCondition(calcPt, p, code, t, pts);
                }
                catch (Exception ex)
                {
                    logService.Err($"Exception occured when writing target link: {ex.Message}\n");
                }
            }
        }
        /// <summary>
        /// Offers every calculated point of the subassembly to TargetPointCondition. A point that
        /// throws is logged and skipped.
        /// </summary>
        private void WriteTargetPoint(List<Autodesk.Civil.DatabaseServices.CalculatedPoint> calcptsToWrite, SubAssemblyPointM p, string code, RoadElevationIntersectPointM t, List<RoadElevationPlotPointM> pts)
        {
            foreach (CalculatedPoint calcPt in calcptsToWrite)
            {
                try
                {
                    TargetPointCondition(calcPt, p, code, t, pts);
                }
                catch (Exception ex)
                {
                    logService.Err($"Exception occured when writing target point: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Adds a plot point when the calculated point carries the code. The exact, case-sensitive
        /// code match is done on CorridorCodes. The point's station, offset and elevation relative
        /// to the baseline are turned into X, Y and Z. Offset keeps the baseline offset, and
        /// CodeOffset keeps the unscaled text offset for CalculatePlotPointAngleProperty.
        /// </summary>
        private void TargetPointCondition(CalculatedPoint calcPt, SubAssemblyPointM p, string cd, RoadElevationIntersectPointM t, List<RoadElevationPlotPointM> pts)
        {
            if (calcPt.CorridorCodes.ToList().Contains(cd))
            {
                var inputPoint = p;
                // The Y of this station–offset–elevation triple is the offset from the baseline,
                // and its Z is the elevation.
                var ptBaseLineLocation = calcPt.StationOffsetElevationToBaseline;
                // The Z of the returned point is the elevation that ends up as the label text.
                Point3d xyzLocation = t.OnBaseLine.StationOffsetElevationToXYZ(ptBaseLineLocation);

                var offsetTxt = inputPoint.TextOffset;
                RoadElevationPlotPointM rePt = new RoadElevationPlotPointM();
                rePt.X = xyzLocation.X;
                rePt.Y = xyzLocation.Y;
                rePt.Z = xyzLocation.Z;
                rePt.Offset = ptBaseLineLocation.Y;
                rePt.Code = cd;
                rePt.CodeOffset = offsetTxt;
               
                
                // Color is copied only for points with an override. DrawText reads IsOverrideColor
                // again before applying AcadColor.
                if (inputPoint.IsOverrideColor)
                {
                    rePt.IsOverrideColor = true;
                    rePt.AcadColor = inputPoint.TextColor.ColorDwg;
                }
                else 
                {
                    rePt.IsOverrideColor = false;
                }
                pts.Add(rePt);
            }
        }

        /// <summary>
        /// Returns the applied assembly used for a target's station. If the exact lookup returns an
        /// assembly, it sets isAppliedAssemblyFound and returns it. If the lookup throws, it uses
        /// the assembly at the nearest corridor station, and the flag stays false. It throws only
        /// when no assembly is obtained and the neighbouring ones are missing as well.
        /// </summary>
        private AppliedAssembly GetAppliedSubassembly(RoadElevationIntersectPointM target, ref bool isAppliedAssemblyFound, List<AppliedAssembly> tempAppliedAssembly, List<double> tempAppliedAssemblyStations)
        {
            Autodesk.Civil.DatabaseServices.Baseline bl = target.OnBaseLine;
            Autodesk.AutoCAD.DatabaseServices.ObjectId alignmentId = ((Autodesk.Civil.DatabaseServices.BaseBaseline)bl).AlignmentId;
            alignmentId.GetObject(OpenMode.ForRead);

            AppliedAssembly appliedAssembly = null;
            AppliedAssembly appliedAssemblyMin = null, appliedAssemblyMax = null;
            try
            {
                // An exact hit happens when the station was added to the baseline region in
                // CreateNewSamplelineGroup or coincides with an existing corridor station.
                appliedAssembly = bl.GetAppliedAssemblyAtStation(target.OnTempAlignmentStation);
                if (appliedAssembly is not null)
                {
                    isAppliedAssemblyFound = true;
                    
                    return appliedAssembly;
                }
                
            }
            catch
            {
                // Only a thrown lookup reaches this fallback. A lookup that returns null without
                // throwing goes straight to the null check below, where the neighbouring
                // assemblies are still null, so it throws.
                isAppliedAssemblyFound = false;//not found

                var targetStation = target.OnTempAlignmentStation;

                var stationCollection = bl.SortedStations();
 
                double previousStation = 0, nextStation = 0;
                // Finds the last station below the target and the first one at or above it.
                // Example: with stations 0, 20 and 40 and a target of 27, previous is 20 and next
                // is 40. With a target beyond the last station, next stays 0.
                for (int i = 0; i < stationCollection.Length; i++)
                {
                    if (stationCollection[i] < targetStation) 
                    {
                        previousStation = stationCollection[i];
                    }
                    else
                    {
                        nextStation = stationCollection[i];
                        break;
                    }
                }

                appliedAssemblyMin = bl.GetAppliedAssemblyAtStation(previousStation);
                appliedAssemblyMax = bl.GetAppliedAssemblyAtStation(nextStation);

                tempAppliedAssembly.Add(appliedAssemblyMin);
                tempAppliedAssembly.Add(appliedAssemblyMax);
                tempAppliedAssemblyStations.Add(previousStation);
                tempAppliedAssemblyStations.Add(targetStation);
                tempAppliedAssemblyStations.Add(nextStation);

                // The nearest station wins. In the example, |20 − 27| = 7 beats |40 − 27| = 13, so
                // the assembly at station 20 is used.
                var minD = stationCollection.OrderBy(x => Math.Abs(x - targetStation)).First();
                appliedAssembly = bl.GetAppliedAssemblyAtStation(minD);

            }
            // A null result is returned as is when both neighbouring assemblies exist.
            // SetAppliedAssemblyAppliedSubassembly then calls GetAppliedSubassemblies on it, which
            // throws and makes WritePlotPoints skip this target.
            if (appliedAssembly is null) 
            {
                if (appliedAssemblyMin is null || appliedAssemblyMax is null)
                    throw new Exception("There is nullity of the corridor's appliedassembly at the station: " + target.OnTempAlignmentStation.ToString());
            }

            return appliedAssembly;
        }
        /// <summary>
        /// Registers the application name if it is missing and returns the xdata for the corridor,
        /// with the name first and then the corridor name, using the caller's transaction when one
        /// is open.
        /// </summary>
        private ResultBuffer GetResultBuffer(CorridorM crr)
        {
            string corridorName = crr.Name;

            using (Transaction trans = c3dDataAccess.GetTransaction(out bool isSelfTransaction))
            {
                RegAppTable rat = (RegAppTable)trans.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead);

                if (!rat.Has(REG_APP_NAME))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord record = new RegAppTableRecord();

                    record.Name = REG_APP_NAME;
                    rat.Add(record);
                    rat.DowngradeOpen();

                    trans.AddNewlyCreatedDBObject(record, true);
                }


                // The app name goes under code 1001 and the corridor name under code 1000.
                // CheckEligible reads these same two type codes back.
                ResultBuffer rb = new ResultBuffer(
                      new TypedValue((int)DxfCode.ExtendedDataRegAppName, REG_APP_NAME),
                      new TypedValue((int)DxfCode.ExtendedDataAsciiString, corridorName)
                  );

                if (isSelfTransaction)
                    trans.Commit();

                return rb;
            }
        }
        /// <summary>
        /// Adds REG_APP_NAME to the RegAppTable if it is not there yet. The table is upgraded to
        /// write only for the add and then downgraded again.
        /// </summary>
        public void WriteRegApp()
        {
            using (Transaction trans = c3dDataAccess.StartTransaction(out bool isSelfTransaction, true))
            {
                RegAppTable rat = trans.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(REG_APP_NAME))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord rtr = new RegAppTableRecord
                    {
                        Name = REG_APP_NAME
                    };
                    rat.Add(rtr);
                    rat.DowngradeOpen();

                    trans.AddNewlyCreatedDBObject(rtr, true);
                }

                if (isSelfTransaction)
                    trans.Commit();

            }
        }
        /// <summary>
        /// Builds the same two-item xdata as the overload above, without touching the database. It
        /// relies on WriteRegApp having registered the name.
        /// </summary>
        private ResultBuffer GetResultBuffer(string corridorName)
        {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, REG_APP_NAME));
            rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, corridorName));

            return rb;
        }
        /// <summary>
        /// Fixes the station each target is labelled at. For every baseline group it either creates
        /// temporary sample lines through the crossing points or takes the station of the sample
        /// line the target was found on. The corridor and each baseline alignment are opened for
        /// write before any change is made.
        /// </summary>
        private List<Autodesk.AutoCAD.DatabaseServices.ObjectId> GenerateSampleLine(CorridorM crrM, List<RoadElevationIntersectPointM> targets)
        {
            var autoCadSampleLineGroupIdList = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            using (var tr = c3dDataAccess.GetTransaction(out bool isSelfTransaction, true))
            {
                crrM.AutocadId.GetObject(OpenMode.ForWrite);
                var groupByBasePoints = targets.GroupBy(x => x.OnBaseLine).Select(r => r);
                foreach (var basePointItem in groupByBasePoints)
                {
                    basePointItem.Key.AlignmentId.GetObject(OpenMode.ForWrite);
                    // IsCreateSections chooses between new stations exactly at the crossing points
                    // and the stations of the existing sample lines.
                    if (_vm.Settings.IsCreateSections)
                    {
                        // The list is assigned anew for each baseline group, so the returned ids
                        // come from the last group processed.
                        autoCadSampleLineGroupIdList = CreateNewSamplelineGroup(basePointItem, tr);
                    }
                    else 
                    {
                        this.SaveCurrentTargetPointStation(basePointItem);
                    }
                }
                if (isSelfTransaction)
                    tr.Commit();
            }
            return autoCadSampleLineGroupIdList;
        }
        /// <summary>
        /// Without new sections, a target's station is that of the existing sample line it crossed,
        /// and the label is placed at that station.
        /// </summary>
        private void SaveCurrentTargetPointStation(IGrouping<Autodesk.Civil.DatabaseServices.Baseline, RoadElevationIntersectPointM> grouping)
        {
            foreach (var item in grouping)
            {
                item.OnTempAlignmentStation = item.OnMainSampleLine.Station;
            }
        }
        /// <summary>
        /// For each target it creates a temporary sample line from the crossing point to the start
        /// of the main sample line, and reads its station along the baseline alignment. That
        /// station is added to every baseline region that covers it, so the corridor gets an
        /// assembly there, and it is stored on the target. The temporary group is then erased.
        /// </summary>
        private List<Autodesk.AutoCAD.DatabaseServices.ObjectId> CreateNewSamplelineGroup(IGrouping<Autodesk.Civil.DatabaseServices.Baseline, RoadElevationIntersectPointM> grouping, Transaction tr)
        {
            var autoCadSampleLinegroupIds = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            Autodesk.Civil.DatabaseServices.Alignment alignment;
            CivilDocument civilDocument = CivilDocument.GetCivilDocument(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
            var baseLineKey = grouping.Key;

            alignment = baseLineKey.AlignmentId.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Alignment;
            // The Guid keeps the group name different each time, so an earlier group with the
            // prefix does not block creation.
            Autodesk.AutoCAD.DatabaseServices.ObjectId sampleLineGroupId = Autodesk.Civil.DatabaseServices.SampleLineGroup.Create($"{COMMAND_NAME}{Guid.NewGuid()}", alignment.ObjectId);
            autoCadSampleLinegroupIds.Add(sampleLineGroupId);
            SampleLineGroup? sampleLineGroup = tr.GetObject(sampleLineGroupId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SampleLineGroup;

            foreach (RoadElevationIntersectPointM target in grouping)
            {
                Point2dCollection pts = new Point2dCollection();
                pts.Add(new Point2d(target.X, target.Y));
                // Any second point works here. The sample line only has to cross the alignment at
                // the target so that its station can be read.
                Point3d firstPoint = target.OnMainSampleLine.StartPoint;//arbitrary
                pts.Add(new Point2d(firstPoint.X, firstPoint.Y));//arbitrary
                Point2dCollection pt = pts;
                Autodesk.AutoCAD.DatabaseServices.ObjectId sampleLineId = Autodesk.Civil.DatabaseServices.SampleLine.Create($"{COMMAND_NAME}{Guid.NewGuid()}", sampleLineGroupId, pt);

                var newSampleLine = tr.GetObject(sampleLineId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SampleLine;
                // The first sample line style in the drawing is assigned.
                newSampleLine.StyleId = civilDocument.Styles.SampleLineStyles[0];

                double getStation = newSampleLine.Station;
                foreach (BaselineRegion region in baseLineKey.BaselineRegions)
                {
                    // Both region ends count as inside. A station already in the region's sorted
                    // list is not added again.
                    if (region.StartStation <= getStation && region.EndStation >= getStation)
                        if (!region.SortedStations().Contains(getStation))
                            region.AddStation(getStation, "");
                }

                // This station is used both for the exact assembly lookup and by PointLocation
                // when placing the labels.
                target.OnTempAlignmentStation = newSampleLine.Station;
            }

            // Erasing the group removes the temporary sample lines, while the stations added to
            // the regions stay.
            sampleLineGroup.Erase();
            
            return autoCadSampleLinegroupIds;
        }

        /// <summary>
        /// Finds where the chosen sample lines cross each corridor baseline. For every baseline,
        /// the alignment's base curve is intersected with each sample line of the selected group,
        /// taken as a flat polyline. Each crossing point becomes a target that records its
        /// alignment, baseline and sample line. On an exception, the error is logged and the
        /// targets found so far are returned.
        /// </summary>
        private List<RoadElevationIntersectPointM> GetIntersectionPoints(CorridorM crr, Corridor corridor)
        {
            List<RoadElevationIntersectPointM> results = new List<RoadElevationIntersectPointM>();
            try
            {
                using (Transaction trans = c3dDataAccess.GetTransaction(out bool isSelfTransaction, true))
                {
                    var alignmentM = crr.SelectedAlignment;
                    var sampleLineGroupM = alignmentM.SelectedSampleLineGroupModel;
                    Alignment? mainAlignment = null;
                    // If the selected alignment does not open, no targets are returned.
                    if (!TryGetAlignment(alignmentM.AutocadId, ref mainAlignment)) return results;

                    foreach (Autodesk.Civil.DatabaseServices.Baseline baseline in corridor.Baselines)
                    {
                        Alignment? baselineAlignment = null;
                        // A baseline whose alignment does not open, or has no base curve, ends the
                        // search. The targets of baselines already processed are returned without
                        // the transaction being committed.
                        if (!TryGetAlignment(((Autodesk.Civil.DatabaseServices.BaseBaseline)baseline).AlignmentId, ref baselineAlignment)) return results;

                        Curve? baseCurve = baselineAlignment.BaseCurve;
                        if (baseCurve is null) return results;

                        // The same sample line group, the one chosen under the selected alignment,
                        // is used against every baseline.
                        SampleLineGroup? sampleLineGroup = sampleLineGroupM.AutocadId.GetObject(OpenMode.ForRead) as SampleLineGroup;
                        if (sampleLineGroup is null)
                            continue;

                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId sampleLineId in sampleLineGroup.GetSampleLineIds())
                        {
                            SampleLine? sampleLine = sampleLineId.GetObject(OpenMode.ForRead) as SampleLine;
                            if (sampleLine is null) continue;

                            Polyline sampleLinePolyLine = SampleLineToPolyLine(sampleLine);
                            Point3dCollection col = new Point3dCollection();
                            // OnBothOperands keeps only the points lying on both the curve and the
                            // sample line. A sample line crossing a curved baseline twice gives
                            // two targets.
                            baseCurve.IntersectWith(sampleLinePolyLine, Intersect.OnBothOperands, col, IntPtr.Zero, IntPtr.Zero);

                            if (col.Count > 0)
                            {
                                foreach (Point3d pt in col)
                                {
                                    RoadElevationIntersectPointM target = new RoadElevationIntersectPointM
                                    {
                                        OnAlignment = baselineAlignment,
                                        OnBaseLine = baseline,
                                        OnMainSampleLine = sampleLine,
                                        X = pt.X,
                                        Y = pt.Y
                                    };
                                    results.Add(target);
                                }

                            }
                        }
                    }


                    if (isSelfTransaction)
                        trans.Commit();
                }
            }
            catch (Exception ex)
            {
                this.logService.Err("Exception occured when getting intersection points: " + ex.Message);
            }
            return results;
        }

        /// <summary>
        /// Selects the text style saved in the settings, ignoring case. TextStylesColl must already
        /// be filled by GetDocTextStyles. An empty saved name, or a name with no match, leaves the
        /// current selection unchanged.
        /// </summary>
        public void UpdateTextStyleByAppSettings() 
        {
            if (string.IsNullOrEmpty(_vm.Settings.TextStyleName))
                return;

            IEnumerable<TextStyleM> foundTextStyle = _vm.TextStylesColl.Where(x => string.Compare(x.Name, _vm.Settings.TextStyleName, true) == 0);
            if(foundTextStyle.Count() > 0) 
            {
                _vm.SelectedTextStyle = foundTextStyle.First();
            }
        }
        /// <summary>
        /// Rebuilds the corridor list of the settings from every corridor in the document, with the
        /// models made by GetCorridorModel. Every corridor comes back unselected, so
        /// UpdateCorridorsByAppSettings and UpdatePointsByAppSettings must run after this to
        /// restore choices.
        /// </summary>
        public void GetDocCorridors()
        {
            List<CorridorM> allModel = new List<CorridorM>();
            using (Transaction trans = c3dDataAccess.StartTransaction(out bool isSelfTransaction))
            {
                var ids = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.CorridorCollection;
                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId corridorId in ids)
                {
                    if (corridorId != Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                        if (corridorId.GetObject(OpenMode.ForRead) != null)
                            if (corridorId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is Corridor crr)
                            {
                                CorridorM crrModel = this.GetCorridorModel(crr);
                                allModel.Add(crrModel);
                            }
                }
                // The list is cleared and refilled in place, not replaced, so anything bound to
                // the collection keeps its reference.
                _vm.Settings.CorridorsColl.Clear();
                allModel.ForEach(item => _vm.Settings.CorridorsColl.Add(item));

                if (isSelfTransaction)
                    trans.Commit();
            }
        }
        /// <summary>
        /// Fills the dialog's text styles with the drawing's.
        /// </summary>
        public void GetDocTextStyles()
        {
            _vm.TextStylesColl = c3dDataAccess.GetRoadElevationDefaults().TextStyleColl;
        }
        /// <summary>
        /// Copies the size of the selected style back to the list entry with the same name. The
        /// name comparison is case-sensitive, and SelectedTextStyle must not be null.
        /// </summary>
        public void UpdateSettingsBySelectedText()
        {
            for (int i = 0; i < _vm.TextStylesColl.Count(); i++)
            {
                if (_vm.TextStylesColl[i].Name == _vm.SelectedTextStyle.Name)
                {
                    _vm.TextStylesColl[i].TextSize = _vm.SelectedTextStyle.TextSize;
                    break;
                }
            }
        }
        /// <summary>
        /// Runs the labelling for one corridor. Earlier labels are erased first if asked. Then come
        /// the targets, the stations and the registered app, followed by the xdata and the texts.
        /// The settings' point precision decides how elevations are written.
        /// </summary>
        public void CreateRoadElevation(CorridorM corridorM, bool isDeletePrvData = false)
        {

            // The non-short-circuit | evaluates both flags. Erasing runs when either one is set.
            if (corridorM.IsDeletePreviousData | isDeletePrvData)
            {
                this.ErasePreviousXrecords(corridorM);
            }

            // The steps below each start a transaction of their own inside this one, so that
            // disposing theirs leaves this one open and their texts are kept.
            using (Transaction trans = c3dDataAccess.StartTransaction(out bool isSelfTransaction))
            {
                Autodesk.Civil.DatabaseServices.Corridor corridor = null;
                // If the corridor id no longer opens as a Corridor, the method returns, and the
                // transaction is disposed without a commit.
                if (!TryGetCorridor(corridorM, ref corridor)) return;

                List<RoadElevationIntersectPointM> targets = GetIntersectionPoints(corridorM, corridor);
                var autoCadSampleLineIds = GenerateSampleLine(corridorM, targets);
                // The name is registered before any text is given xdata. Otherwise, assigning
                // XData in DrawText fails, and the texts cannot be found again for erasing.
                WriteRegApp();

                ResultBuffer resultBuffer = GetResultBuffer(corridorM.Name);
                TextStyleM txtStyle = _vm.SelectedTextStyle;
                this.WritePlotPoints(corridorM, targets, resultBuffer, txtStyle, _vm.Settings.SelectedPointPrecision);



                if (isSelfTransaction)
                    trans.Commit();
            }
        }

        /// <summary>
        /// Appends the text to model space and registers it with the transaction, committing only a
        /// transaction started here.
        /// </summary>
        private void AddToModalSpace(DBText text)
        {
            using (Transaction trans = c3dDataAccess.StartTransaction(out bool isSelfTransaction, true))
            {
                BlockTable bt = trans.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord? btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                btr.AppendEntity(text);
                trans.AddNewlyCreatedDBObject(text, true);

                if (isSelfTransaction)
                    trans.Commit();
            }
        }

        /// <summary>
        /// Stores a plot point on its target. Points from an assembly found at the exact station
        /// keep their elevation. Points from the nearest-station fallback keep it only when
        /// ShowApproximatingValues is on; otherwise Z becomes double.MaxValue, shown as "*".
        /// </summary>
        private void FindOutPoint(RoadElevationIntersectPointM target, RoadElevationPlotPointM point, bool isExactMatch)
        {
            if (isExactMatch)
            {
                target.PlotPointsColl.Add(point);
            }
            else
            {
                if (!_vm.Settings.ShowApproximatingValues)
                    point.Z = double.MaxValue;

                target.PlotPointsColl.Add(point);
            }
        }
        /// <summary>
        /// Entries whose code equals the given one, ignoring case.
        /// </summary>
        private List<SubAssemblyPointM> GetTargetCollection(IEnumerable<SubAssemblyPointM> crrPts, string code)
        {
            return crrPts.Where(x => string.Compare(x.Code, code, true) == 0).ToList();
        }
        /// <summary>
        /// The points marked IsSelected on the corridor, copied to a new list.
        /// </summary>
        private List<SubAssemblyPointM> GetTargetCollection(CorridorM crr)
        {

            var selectedSubAssemblyCorridorPoints = crr.SubAssemblyPointsColl.Where(x => x.IsSelected).ToList();
            return selectedSubAssemblyCorridorPoints;
        }
        /// <summary>
        /// The match requires exactly equal doubles for X, Y, Z and offset, and codes equal
        /// ignoring case. Points that differ by rounding count as separate.
        /// </summary>
        private bool IsPlotPointExisting(RoadElevationIntersectPointM target, RoadElevationPlotPointM foundPlotPoint)
        {
            return target.PlotPointsColl.Where(x => x.X == foundPlotPoint.X &&
                                                    x.Y == foundPlotPoint.Y &&
                                                    x.Z == foundPlotPoint.Z &&
                                                    x.Offset == foundPlotPoint.Offset &&
                                                    string.Compare(x.Code, foundPlotPoint.Code, true) == 0).Count() > 0;
        }
        /// <summary>
        /// Returns false when the id does not open as a Corridor. crr is then null.
        /// </summary>
        private bool TryGetCorridor(CorridorM crrM, ref  Corridor crr)
        {
            crr = crrM.AutocadId.GetObject(OpenMode.ForRead) as Corridor;
            if (crr is null)
                return false;
            return true;
        }
        /// <summary>
        /// Returns false when the id does not open as an Alignment. alignment is then null.
        /// </summary>
        private bool TryGetAlignment(Autodesk.AutoCAD.DatabaseServices.ObjectId alignmentId, ref Alignment alignment)
        {
            alignment = alignmentId.GetObject(OpenMode.ForRead) as Alignment;
            if (alignment == null) return false;
            return true;
        }

        /// <summary>
        /// Builds an in-memory polyline through the sample line's vertices in order, with zero
        /// bulge and width. It is never added to the database and serves only for IntersectWith.
        /// </summary>
        Polyline SampleLineToPolyLine(SampleLine sampleLine)
        {
            Polyline polyline = new Polyline();
            int idx = 0;
            foreach (SampleLineVertex vertex in sampleLine.Vertices)
            {
                // A default Plane is the world XY plane, so each vertex is flattened to its X and
                // Y.
                polyline.AddVertexAt(idx, vertex.Location.Convert2d(new Plane()), 0, 0, 0);
                idx++;
            }
            return polyline;
        }
        #region xrecord
        /// <summary>
        /// Erases every TEXT whose xdata names this application and this corridor. Texts of other
        /// corridors, or without such xdata, are left in place. Errors are logged and end the erase
        /// without rethrowing.
        /// </summary>
        private void ErasePreviousXrecords(CorridorM crr)
        {
            try
            {
                var objIds = GetAllModelSpaceObjectIds();
                using (Transaction trans = c3dDataAccess.StartTransaction(out bool isSelfTransaction))
                {
                    var foundObjects = GetDBObjects(objIds, trans);
                    var filteredFoundObjects = GetFilteredFoundObjects(foundObjects, REG_APP_NAME, crr.Name);
                    DeleteDBObjects(filteredFoundObjects);

                    if (isSelfTransaction)
                        trans.Commit();
                }
            }
            catch (Exception ex)
            {
                this.logService.Err("Exception occured when deleting previous eRecord: " + ex.Message);
            }
        }
        /// <summary>
        /// Each object is upgraded to write before erasing, because GetDBObjects opened it for
        /// read.
        /// </summary>
        private void DeleteDBObjects(List<DBObject> targetFoundObjects)
        {
            foreach (var targetFoundObject in targetFoundObjects)
            {
                targetFoundObject.UpgradeOpen();
                targetFoundObject.Erase(true);
            }
        }
        private List<DBObject> GetDBObjects(Autodesk.AutoCAD.DatabaseServices.ObjectId[] ids, Transaction trans)
        {
            var retObjs = new List<DBObject>();
            foreach (var id in ids)
            {
                // Objects are opened for read, with erased ones included; only the ones chosen
                // for erasing are opened for write in the next step.
                var obj = trans.GetObject(id, OpenMode.ForRead, true);
                retObjs.Add(obj);
            }
            return retObjs;
        }
        /// <summary>
        /// Keeps the objects that pass CheckEligible, in their original order.
        /// </summary>
        private List<DBObject> GetFilteredFoundObjects(List<DBObject> foundObjects, string regAppName, string corridorName)
        {
            var retObjs = new List<DBObject>();
            foreach (var obj in foundObjects)
            {
                if (CheckEligible(obj, regAppName, corridorName))
                    retObjs.Add(obj);
            }
            return retObjs;
        }

        /// <summary>
        /// True when the first app name and the first ASCII string in the xdata equal the given
        /// names, both compared ignoring case. Objects without xdata are rejected.
        /// </summary>
        private bool CheckEligible(DBObject obj, string regAppName, string corridorName)
        {
            ResultBuffer rb = obj.XData;

            if (rb == null)
                return false;

            // 1001 and 1000 are the numeric values of the xdata codes used in GetResultBuffer,
            // ExtendedDataRegAppName and ExtendedDataAsciiString.
            var foundObjectRegAppName = GetValueFromResultBufferByType(rb, 1001);
            var foundObjectCorridorName = GetValueFromResultBufferByType(rb, 1000);

            return string.Compare(regAppName, foundObjectRegAppName, true) == 0 &&
                   string.Compare(corridorName, foundObjectCorridorName, true) == 0;
        }

        /// <summary>
        /// Returns the first value with the type code, as text, or an empty string when the code
        /// does not occur.
        /// </summary>
        private string GetValueFromResultBufferByType(ResultBuffer rb, short typecode)
        {
            var foundItem = rb.AsArray().Where(x => x.TypeCode == typecode);
            if (foundItem.Count() == 0)
                return string.Empty;

            var obj = foundItem.First().Value;
            return obj.ToString();
        }

        /// <summary>
        /// Selects all entities of DXF type "TEXT" through the editor's SelectAll. Any status other
        /// than OK, including an empty selection, gives an empty array, so nothing is erased.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.ObjectId[] GetAllModelSpaceObjectIds()
        {
            TypedValue tvs0 = new TypedValue(0, "TEXT");
            SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[] { tvs0 });
            PromptSelectionResult SelectionResult = editor.SelectAll(selectionFilter);
            if (SelectionResult.Status != PromptStatus.OK)
            {
                this.logService.Inf("No Entity Selected in Model Space!\n");
                return new Autodesk.AutoCAD.DatabaseServices.ObjectId[] { };
            }
            return SelectionResult.Value.GetObjectIds();
        }
        #endregion
        #endregion

        public void UpdateSettingsByCurrentCorridors_TODO()
        {
            var globalPoints = _vm.Settings.SubAssemblyPointsColl;
            foreach (CorridorM corridor in _vm.Settings.CorridorsColl.Where(x => x.IsSelected))
            {
                var selectedPoints = corridor.SubAssemblyPointsColl.Where(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Copies each selected corridor's selected points into the global point settings. Global
        /// selections are cleared at the start of every corridor's pass. A code already present,
        /// matched ignoring case, gets the corridor's selection and offset, and its colors too when
        /// override is on. An unknown code is added as the corridor's own point object.
        /// </summary>
        public void UpdateSettingsByCurrentCorridors()
        {
            var globalPoints = _vm.Settings.SubAssemblyPointsColl;
            foreach (CorridorM corridor in _vm.Settings.CorridorsColl.Where(x => x.IsSelected).ToArray())
            {
                IEnumerable<SubAssemblyPointM> selectedPoints = corridor.SubAssemblyPointsColl.Where(x => x.IsSelected);
                foreach (SubAssemblyPointM globalPoint in globalPoints)
                {
                    globalPoint.IsSelected = false;
                }

                foreach (SubAssemblyPointM point in selectedPoints.ToArray())
                {
                    IEnumerable<SubAssemblyPointM> foundPoints = globalPoints.Where(x => string.Compare(x.Code, point.Code, true) == 0);
                    if (foundPoints.Count() > 0)
                    {
                        SubAssemblyPointM foundPoint = foundPoints.First();
                        foundPoint.IsOverrideColor = point.IsOverrideColor;
                        if (foundPoint.IsOverrideColor)
                        {
                            foundPoint.TextColor = point.TextColor;
                            foundPoint.Color = point.Color;
                        }
                        foundPoint.IsSelected = point.IsSelected;
                        foundPoint.TextOffset = point.TextOffset;
                    }
                    else
                    {
                        globalPoints.Add(point);
                    }
                }
            }
        }
    }
    #endregion
}
