/*
 * Places a COGO point wherever a sample line of one alignment crosses a second alignment's base
 * curve. The command prompts for two alignments and passes their ids to the drawing method. That
 * method opens both alignments in an outer transaction and enumerates the Extensions iterator. The
 * iterator runs its own nested transaction over every sample line group and sample line, turning
 * each sample line into a temporary polyline to intersect with. Each point it yields becomes a
 * COGO point named from its coordinates, and all of them are created before the outer transaction
 * commits.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class DrawPointsIntersectionCMD : IC3DCMD
    {
        public Version Version
        {
            get => _Version;
            set => _Version = value;
        }
        Version _Version = new Version(2024, 1, 1);

        public void Execute()
        {
            CmdDrawPointsOnIntersection();
        }

        public static void CmdDrawPointsOnIntersection()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;
            var peo = new PromptEntityOptions("\nSelect source alignment:");
            peo.SetRejectMessage("\nPlease select an alignment");
            // The true argument accepts only the exact Alignment class. The same options object is
            // reused for the second prompt, so that prompt keeps this filter.
            peo.AddAllowedClass(typeof(Alignment), true);
            var per = editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            var sourceAlignId = per.ObjectId;

            peo.Message = "\nSelect second alignment";
            per = editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            var otherAlignId = per.ObjectId;

            DrawPointOnSampleLineIntersection(sourceAlignId, otherAlignId);
        }

        public static void DrawPointOnSampleLineIntersection(ObjectId sourceAlignId, ObjectId otherAlignId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var civildoc = CivilApplication.ActiveDocument;
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                Alignment sourceAlign = transaction.GetObject(sourceAlignId, OpenMode.ForRead) as Alignment;
                Alignment otherAlign = transaction.GetObject(otherAlignId, OpenMode.ForRead) as Alignment;
                BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // The extension method is lazy, so its nested transaction starts only when this
                // loop begins. It commits after the last sample line, and each point is drawn
                // while that transaction is still open.
                foreach (var pointOfIntersection in sourceAlign.SampleLinesIntersectionWith(otherAlign))
                {
                    DrawCogoPoint(pointOfIntersection);
                }
                // Committing here keeps the COGO points that DrawCogoPoint created and edited
                // through this top transaction.
                transaction.Commit();
            }
        }

        static void DrawCogoPoint(Point3d location)
        {
            var id = CivilApplication.ActiveDocument.CogoPoints.Add(location, "POI", false);
            // ObjectId.GetObject opens through the top transaction, so this call must run inside
            // the caller's open transaction.
            CogoPoint cogoPoint = id.GetObject(OpenMode.ForWrite) as CogoPoint;
            // For example, a location of (100.5, 200.25, 3) gives the name 100.5_200.25, because Z
            // is not part of the name.
            cogoPoint.PointName = $"{location.X}_{location.Y}";
            // This replaces the POI description passed to Add.
            cogoPoint.RawDescription = "SL POI";
        }
    }

    public static class Extensions
    {
        public static IEnumerable<Point3d> SampleLinesIntersectionWith(this Alignment source, Alignment other)
        {
            var Entity = other.BaseCurve;
            using (Transaction transaction =
                source.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId sampleLineGroupId in source.GetSampleLineGroupIds())
                {
                    SampleLineGroup sampleLineGroup = transaction.GetObject(sampleLineGroupId, OpenMode.ForRead) as SampleLineGroup;
                    foreach (ObjectId sampleLineId in sampleLineGroup.GetSampleLineIds())
                    {
                        SampleLine sampleLine = transaction.GetObject
                            (sampleLineId, OpenMode.ForRead) as SampleLine;
                        // The polyline is never added to the database, so disposing it here frees
                        // it once the intersection test is done.
                        using (var sampleLineBase = sampleLine.GetBasePLine())
                        {
                            Point3dCollection intersectionPts = new Point3dCollection();
                            // OnBothOperands keeps only points that lie on both the alignment
                            // curve and the sample line segments, not on their extensions.
                            Entity.IntersectWith(sampleLineBase, Intersect.OnBothOperands, intersectionPts, (IntPtr)0, (IntPtr)0);
                            if (intersectionPts.Count > 0)
                                {
                                // Only the first crossing for each sample line is yielded, and any
                                // further crossings are ignored.
                                yield return intersectionPts[0];
                            }
                        }
                    }
                }
                transaction.Commit();
            }

        }

        public static Polyline GetBasePLine(this SampleLine sline)
        {
            Polyline plineBase1 = new Polyline();
            int idx = 0;
            foreach (SampleLineVertex v in sline.Vertices)
            {
                // A default Plane is the world XY plane, so Z is dropped from each vertex. Zero
                // bulge and widths make straight segments: vertices (0,0,5) and (10,0,7) give a
                // flat line from (0,0) to (10,0).
                plineBase1.AddVertexAt(idx, v.Location.Convert2d(new Plane()), 0.0, 0.0, 0.0);
                ++idx;
            }
            return plineBase1;
        }
    }
}
