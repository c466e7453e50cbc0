/*
 * Walks every layout in the drawing's layout dictionary and makes each one current, except the
 * layout whose name equals one fixed string. For every viewport on the layout it prints the
 * viewport number and works out a view that fits the drawing's stored extents. That view is
 * applied only to the viewports numbered 2 and 3, each with its own margin. After applying it, the
 * command switches to model space and sets a system variable to that viewport's number. Viewport
 * changes are kept only through the commit at the end.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class ChangeZoomInPaperspaceCMD : IC3DCMD
    {
        public Version Version { get; set; } = new Version(2024, 1, 1);

        public void Execute()
        {
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            Editor editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayoutManager layoutManager = LayoutManager.Current;
                // These WriteMessage calls use format strings, with the layout count and the
                // current layout name as arguments.
                editor.WriteMessage(StringTable.Get(80426), layoutManager.LayoutCount);
                editor.WriteMessage(StringTable.Get(80478), layoutManager.CurrentLayout);

                using (var layouts = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    foreach (DBDictionaryEntry entry in layouts)
                    {
                        using (var layout = tr.GetObject(entry.Value, OpenMode.ForRead) as Layout)
                        {
                            // The layout with this name is not made current, but its viewports are
                            // still processed below.
                            if (layout.LayoutName != StringTable.Get(80524))
                            {
                                layoutManager.CurrentLayout = layout.LayoutName;
                            }

                            editor.WriteMessage(StringTable.Get(80538), layout.LayoutName);

                            var layoutBlock = tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                            // Lists everything in the layout's block; only entities that open as a
                            // Viewport are processed.
                            foreach (ObjectId id in layoutBlock)
                            {
                                var viewport = tr.GetObject(id, OpenMode.ForRead) as Viewport;
                                if (viewport == null)
                                {
                                    continue;
                                }

                                editor.WriteMessage(StringTable.Get(80578), viewport.Number);
                                // Width over height of the viewport on paper; it is used to fit
                                // the view to the viewport's shape.
                                double aspectRatio = viewport.Width / viewport.Height;
                                // Extmin and Extmax are the drawing's stored extents, so every
                                // viewport is fitted to the same box.
                                Point3d extMax = db.Extmax;
                                Point3d extMin = db.Extmin;
                                var extents = new Extents3d();
                                extents.Set(extMin, extMax);

                                // Builds the view-to-world transform from the view direction,
                                // target and twist, then inverts it, so the extents are expressed
                                // in the viewport's own view coordinates.
                                Matrix3d worldToView = Matrix3d.PlaneToWorld(viewport.ViewDirection);
                                worldToView = Matrix3d.Displacement(viewport.ViewTarget - Point3d.Origin) * worldToView;
                                worldToView = Matrix3d.Rotation(-viewport.TwistAngle, viewport.ViewDirection, viewport.ViewTarget) * worldToView;
                                worldToView = worldToView.Inverse();
                                extents.TransformBy(worldToView);

                                double width = extents.MaxPoint.X - extents.MinPoint.X;
                                double height = extents.MaxPoint.Y - extents.MinPoint.Y;
                                var center = new Point2d((extents.MaxPoint.X + extents.MinPoint.X) * 0.5, (extents.MaxPoint.Y + extents.MinPoint.Y) * 0.5);
                                // Only the view height is set, so when the extents are relatively
                                // wider than the viewport the height is raised until the width
                                // fits. For example, with aspect 2, width 100 and height 30, the
                                // height becomes 50. With width 80 and height 50 it stays 50.
                                if (width > height * aspectRatio)
                                {
                                    height = width / aspectRatio;
                                }

                                // Only viewports 2 and 3 are changed; any other number is just
                                // reported.
                                if (viewport.Number == 2)
                                {
                                    viewport.UpgradeOpen();
                                    // A factor of 1.01 leaves about a 1% margin: a fitted height
                                    // of 50 gives a view height of 50.5.
                                    viewport.ViewHeight = height * 1.01;
                                    viewport.ViewCenter = center;
                                    viewport.Visible = true;
                                    viewport.On = true;
                                    viewport.UpdateDisplay();
                                    // Switching to model space first lets the system variable set
                                    // next activate this viewport by its number.
                                    editor.SwitchToModelSpace();
                                    AcadApp.SetSystemVariable(StringTable.Get(1706), viewport.Number);
                                }

                                if (viewport.Number == 3)
                                {
                                    viewport.UpgradeOpen();
                                    // Viewport 3 gets a wider margin: a fitted height of 50
                                    // becomes 62.5.
                                    viewport.ViewHeight = height * 1.25;
                                    viewport.ViewCenter = center;
                                    viewport.Visible = true;
                                    viewport.On = true;
                                    viewport.UpdateDisplay();
                                    editor.SwitchToModelSpace();
                                    AcadApp.SetSystemVariable(StringTable.Get(1706), viewport.Number);
                                }
                            }
                        }
                    }
                }

                // Commits the viewport view, visibility and on/off changes made while they were
                // open for write.
                tr.Commit();
            }
        }
    }
}
