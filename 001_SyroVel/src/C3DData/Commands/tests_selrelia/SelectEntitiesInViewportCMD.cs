using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    /// <summary>
    /// Selects the model space entities whose bounding boxes overlap the model area seen through a
    /// picked paper space viewport.
    /// </summary>
    public class SelectEntitiesInViewportCMD : IC3DCMD
    {
        private Version _version = new Version(2024, 1, 1);
        public Version Version { get => _version; set => _version = value; }
        public void Execute()
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            // Prompt user to select a Viewport in Paper Space
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect a Viewport in Paper Space: ");
            peo.SetRejectMessage("\nInvalid selection. Please select a Viewport.");
            // With exactMatch false, classes derived from Viewport are accepted too.
            peo.AddAllowedClass(typeof(Viewport), false);

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                Viewport vp = tr.GetObject(per.ObjectId, OpenMode.ForRead) as Viewport;
                double vpHeight = vp.Height;
                double vpWidth = vp.Width;
                var vpMin = new Point3d(vp.CenterPoint.X - vpWidth / 2.0, vp.CenterPoint.Y - vpHeight / 2.0, 0);
                var vpMax = new Point3d(vp.CenterPoint.X + vpWidth / 2.0, vp.CenterPoint.Y + vpHeight / 2.0, 0);

                // Define the area covered by the viewport
                Extents3d vpExtents = GetViewportExtents(vp);

                // Access the Model Space
                BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                List<ObjectId> entitiesInViewport = new List<ObjectId>();

                // Iterate over all model space entities
                foreach (ObjectId entId in ms)
                {
                    if (entId.IsErased) continue;

                    Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;

                    // Ensure the entity is visible and within the viewport
                    if (ent == null || !ent.Visible) continue;

                    try
                    {
                        // GeometricExtents throws for entities that have no extents. The catch
                        // below skips those entities.
                        Extents3d entExtents = ent.GeometricExtents;
                        // Only X and Y are tested, so an entity at any elevation counts if its
                        // plan box overlaps.
                        if (BoundingBoxesOverlap(entExtents, vpExtents))
                        {
                            entitiesInViewport.Add(entId);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Some entities may not have geometric extents
                        continue;
                    }
                }

                ed.WriteMessage($"\nEntities in viewport: {entitiesInViewport.Count}");

                // Select the entities in model space
                ed.SetImpliedSelection(entitiesInViewport.ToArray());

                ed.Regen();
                tr.Commit();
            }

        }
        /// <summary>
        /// Checks if two bounding boxes overlap.
        /// </summary>
        /// <param name="a">First bounding box.</param>
        /// <param name="b">Second bounding box.</param>
        /// <returns>True if the bounding boxes overlap, otherwise false.</returns>
        private bool BoundingBoxesOverlap(Extents3d a, Extents3d b)
        {
            // The comparisons are inclusive, so boxes that only touch count as overlapping. For
            // example, a.Max.X = 5 with b.Min.X = 5 returns true.
            return a.MaxPoint.X >= b.MinPoint.X &&
                   a.MinPoint.X <= b.MaxPoint.X &&
                   a.MaxPoint.Y >= b.MinPoint.Y &&
                   a.MinPoint.Y <= b.MaxPoint.Y;
        }

        /// <summary>
        /// Gets the extents of a viewport in model space coordinates.
        /// </summary>
        /// <param name="vp">The viewport.</param>
        /// <returns>The extents of the viewport in model space.</returns>
        private Extents3d GetViewportExtents(Viewport vp)
        {
            // Viewport properties
            var viewCenter = vp.ViewCenter;
            var viewHeight = vp.ViewHeight;
            // The model width follows the viewport's paper aspect ratio. For example, a 200 x 100
            // viewport with ViewHeight 50 gives a viewWidth of 100.
            var viewWidth = viewHeight * (vp.Width / vp.Height);
            var minView = new Point3d(viewCenter.X - viewWidth / 2.0, viewCenter.Y - viewHeight / 2.0, 0);
            var maxView = new Point3d(viewCenter.X + viewWidth / 2.0, viewCenter.Y + viewHeight / 2.0, 0);

            // Transform from viewport to model space
            var viewTargetPlaneToWorld = Matrix3d.PlaneToWorld(vp.ViewDirection);
            // The order matters: first map the view plane to world, then move it to the view
            // target, then undo the twist about the view direction through the target.
            viewTargetPlaneToWorld = viewTargetPlaneToWorld.PreMultiplyBy(Matrix3d.Displacement(vp.ViewTarget - Point3d.Origin));
            var viewRotation = Matrix3d.Rotation(-vp.TwistAngle, vp.ViewDirection, vp.ViewTarget);
            var matrixViewToWorld = viewTargetPlaneToWorld.PreMultiplyBy(viewRotation);

            // Transform min and max view points to model space
            var modelMin = minView.TransformBy(matrixViewToWorld);
            var modelMax = maxView.TransformBy(matrixViewToWorld);
            var modelExtents = new Extents3d(modelMin, modelMin);
            modelExtents.AddPoint(modelMax);
            modelExtents.AddPoint(new Point3d(minView.X, maxView.Y, 0).TransformBy(matrixViewToWorld));
            modelExtents.AddPoint(new Point3d(maxView.X, minView.Y, 0).TransformBy(matrixViewToWorld));

            // All four corners are transformed and used to build the extents.
            return modelExtents;
        }
    }
}
