/*
 * Lists every entity in the drawing's paper space block, writing each entity's type name and
 * handle to the command line. The work runs inside one read-only transaction, which is committed
 * at the end.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class GetPaperSpaceEntitiesCMD : IC3DCMD
    {
        public Version Version
        {
            get => _Version;
            set => _Version = value;
        }
        Version _Version = new Version(2024, 1, 1);

        public void Execute()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction transaction =
                      db.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject
                        (db.BlockTableId, OpenMode.ForRead)
                    as BlockTable;
                // BlockTableRecord.PaperSpace names a single paper space block, so entities in
                // other layouts' blocks are not visited.
                BlockTableRecord blockTableRecord = transaction.GetObject
                        (blockTable[BlockTableRecord.PaperSpace],
                            OpenMode.ForRead) as BlockTableRecord;
                foreach (var objectId in blockTableRecord)
                {
                    Entity entity = transaction.GetObject
                        (objectId, OpenMode.ForRead) as Entity;
                    // Records that are not entities yield null from the as cast and are skipped.
                    if(entity != null)
                    {
                        doc.Editor.WriteMessage
                             ($"\nFound Polyline with Id {entity.GetType().Name} {entity.Handle}");
                    }
                }
                transaction.Commit();
            }
        }
    }
}
