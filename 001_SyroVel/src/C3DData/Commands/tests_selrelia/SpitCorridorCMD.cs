/*
 * Splits Civil 3D corridor baseline regions where selected lightweight polylines cross the
 * corridor's centerline alignments. SpitCorridor gathers the polylines and the corridor, then
 * calls CheckGiaocat once per polyline with the list accumulated so far. CheckGiaocat turns each
 * crossing into an alignment station and, for every region whose range holds it, adds a station,
 * splits the region and rebuilds the corridor. CheckGiaocat's transaction is started while
 * SpitCorridor's is still open.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;


namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class SpitCorridorCMD : IC3DCMD
    {
        private Version _version = new Version(2024, 1, 1);
        public Version Version { get => _version; set => _version = value; }

        public void Execute()
        {
            SpitCorridor();
        }

        public void SpitCorridor()
        {
            Document dx = Application.DocumentManager.MdiActiveDocument;
            Database db = dx.Database;
            Editor ed = dx.Editor;
            List<Polyline> corridorEntities = new List<Polyline>();
            // create a filter to select only polylines from model
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue(0, "LWPOLYLINE"),
            });
            PromptSelectionOptions selOptionsPieces = new PromptSelectionOptions();
            selOptionsPieces.MessageForAdding = "\n Valitse eväkintoleikkaukset";
            // The filter limits the pick to entities whose DXF type name (group code 0) is
            // LWPOLYLINE, so the cast to Polyline below holds.
            PromptSelectionResult pisituspieceSel = ed.GetSelection(selOptionsPieces, filter);
            if (pisituspieceSel.Status != PromptStatus.OK) return;

            // Prompt user to select entity
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect a Corridor: ");
            peo.SetRejectMessage("\nInvalid selection. Please select a Corridor.");
            // The true argument requires an exact Corridor class match rather than also accepting
            // derived classes.
            peo.AddAllowedClass(typeof(Corridor), true);

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            // Holds the picked corridor's ObjectId; the corridor itself is opened for write inside
            // the loop.
            var tr = per.ObjectId;

            using (Transaction acTrans = dx.Database.TransactionManager.StartTransaction())
            {
                foreach (var sel in pisituspieceSel.Value.GetObjectIds())
                {
                    var polyline2d = (Polyline)acTrans.GetObject(sel, OpenMode.ForRead);
                    corridorEntities.Add(polyline2d);

                    Corridor corridor = (Corridor)acTrans.GetObject(tr, OpenMode.ForWrite);

                    // corridorEntities keeps growing, so with three polylines the calls receive
                    // one, two and then three of them, and earlier polylines are processed again.
                    CheckGiaocat(corridor, corridorEntities);
                }

                // Changes committed by the nested transactions in CheckGiaocat are kept only if
                // this outer commit happens.
                acTrans.Commit();
            }
        }

        public void CheckGiaocat(Corridor corridor, List<Polyline> polylines)
        {
            Document dx = Application.DocumentManager.MdiActiveDocument;
            Database db = dx.Database;
            Editor ed = dx.Editor;
            using (Transaction trans = dx.Database.TransactionManager.StartTransaction())
            {
                // Get corridor alignments
                List<Alignment> corridorAlignments = new List<Alignment>();
                List<double> intersectionsList = new List<double>();
                foreach (Baseline baseline in corridor.Baselines)
                {
                    var alignment = (Alignment)trans.GetObject(baseline.AlignmentId, OpenMode.ForRead);

                    // Only centerline alignments are checked; baselines on other alignment types
                    // are ignored.
                    if (alignment.AlignmentType == AlignmentType.Centerline)
                    {

                        corridorAlignments.Add(alignment);
                    }
                }
                // Iterate through alignments and check for intersections with polylines
                foreach (var polyline in polylines)
                {
                    Point3dCollection intersectionPoints = new Point3dCollection();
                    foreach (var alignment in corridorAlignments)
                    {
                        // Both lists are reset for each alignment, so stations from one alignment
                        // are never tested against another alignment's regions.
                        intersectionPoints.Clear();
                        intersectionsList.Clear();
                        // OnBothOperands keeps only points lying on both the polyline and the
                        // alignment, with neither one extended.
                        polyline.IntersectWith(alignment, Intersect.OnBothOperands, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
                        foreach (Point3d intersectPoint in intersectionPoints)
                        {
                            // The crossing is snapped onto the alignment without extending it.
                            // StationOffset then gives the alignment station of that point,
                            // which is compared against region stations.
                            Point3d closestPointOnAlignment = alignment.GetClosestPointTo(intersectPoint, false);
                            double closestPointStation = 0.0, closestPointOffset = 0.0;
                            alignment.StationOffset(closestPointOnAlignment.X, closestPointOnAlignment.Y, ref closestPointStation, ref closestPointOffset);
                            // Stations are compared with exact double equality, so two crossings
                            // merge only when they give the identical station.
                            if (intersectionsList.Contains(closestPointStation) == false)
                            {
                                intersectionsList.Add(closestPointStation);
                            }

                            foreach (Baseline baseline in corridor.Baselines)
                            {
                                if (baseline.AlignmentId == alignment.ObjectId)
                                {
                                    BaselineRegionCollection baselineRegions = baseline.BaselineRegions;


                                    // The whole station list is walked for every crossing point.
                                    // With crossings at stations 100 and 250, the first pass tries
                                    // 100 and the second tries 100 and 250.
                                    foreach (var intersection in intersectionsList)
                                    {
                                        ed.WriteMessage("Leikkauksen keskikohdan staide: " + intersection.ToString());
                                        foreach (BaselineRegion baselineRegion in baselineRegions)
                                        {
                                            // Both region ends are inclusive, so a crossing
                                            // exactly at a region's start or end station also
                                            // triggers an add and split.
                                            if (intersection >= baselineRegion.StartStation && intersection <= baselineRegion.EndStation)
                                            {
                                                // Any exception from adding, splitting or rebuilding
                                                // skips just this region.
                                                try
                                                {
                                                    baselineRegion.AddStation(intersection, "CHECKGIAOCAT");
                                                    baselineRegion.Split(intersection);
                                                    // The corridor is rebuilt after each successful
                                                    // split, before the next region or station is tried.
                                                    corridor.Rebuild();
                                                }
                                                catch
                                                { continue; }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                trans.Commit();
            }
        }
    }
}
