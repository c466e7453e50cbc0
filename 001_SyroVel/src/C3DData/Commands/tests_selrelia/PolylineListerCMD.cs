using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    /// <summary>
    /// Command that lists the 2D and 3D polylines in model space.
    /// </summary>
    public class PolylineListerCMD: IC3DCMD
    {
        public Version Version { get => _Version; set => _Version = value; }
        Version _Version = new Version(2024, 1, 1);

        public void Execute()
        {
            ListAllPolylines();
        }

        public void ListAllPolylines()
        {
            // Get the current document and database
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.
              Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Start transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Get the block table
                BlockTable bt;
                bt = trans.GetObject(db.BlockTableId,
                                     OpenMode.ForRead) as BlockTable;

                // Get the block table record for the model space and open it for read
                BlockTableRecord btr;
                btr = trans.GetObject(bt[BlockTableRecord.ModelSpace],
                                      OpenMode.ForRead) as BlockTableRecord;

                // Loop through all entities in the block table
                foreach (ObjectId objId in btr)
                {
                    // Get the entity object
                    Entity entity = trans.GetObject(objId, OpenMode.ForRead) as Entity;

                    // Check if the entity is a polyline
                    if (entity is Polyline polyline)
                    {
                        // Output the polyline's properties
                        ed.WriteMessage($"\nPolyline found! ID: {polyline.ObjectId}, " +
                                        $"Layer: {polyline.Layer}, " +
                                        $"LayerId: {polyline.LayerId}, " +
                                        $"Number of Vertices: { polyline.NumberOfVertices}");
                    }
                    else if (entity is Polyline3d polyline3d)
                    {
                        // Output the polyline's properties
                        ed.WriteMessage($"\nPolyline found! ID: {polyline3d.ObjectId}, " +
                                        $"Layer: {polyline3d.Layer}, " +
                                        $"LayerId: {polyline3d.LayerId} ");
                    }
                }

                // Commit the transaction
                trans.Commit();
            }
        }
    }
}
