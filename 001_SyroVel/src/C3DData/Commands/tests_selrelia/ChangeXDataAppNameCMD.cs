/*
 * Moves XData from one registered application name to another on every entity in model space. It
 * first registers the new name in the RegApp table if it is missing. It then rewrites each
 * entity's application-name group codes that equal the old name. Entities in paper space layouts
 * or block definitions are not visited.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class ChangeXDataAppNameCMD : IC3DCMD
    {
        public Version Version { get; set; } = new Version(2024, 1, 1);

        public void Execute()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string oldAppName = StringTable.Get(80370);
            string newAppName = StringTable.Get(80398);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var regAppTable = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                // The new name must be registered before XData can refer to it; the table is
                // upgraded to write only when a record is actually added.
                if (!regAppTable.Has(newAppName))
                {
                    regAppTable.UpgradeOpen();
                    var regApp = new RegAppTableRecord { Name = newAppName };
                    regAppTable.Add(regApp);
                    tr.AddNewlyCreatedDBObject(regApp, true);
                }

                var blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                foreach (ObjectId id in modelSpace)
                {
                    // Objects are opened for read; only those whose XData changes are opened for
                    // write.
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null || entity.XData == null)
                    {
                        continue;
                    }

                    TypedValue[] values = entity.XData.AsArray();
                    bool changed = false;
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Group code 1001 marks the start of an application's XData group. The
                        // match with == is exact and case-sensitive, and every matching group is
                        // renamed.
                        if (values[i].TypeCode == 1001 && (string)values[i].Value == oldAppName)
                        {
                            values[i] = new TypedValue(1001, newAppName);
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        // The whole buffer is assigned back, because changing the array alone
                        // leaves the entity untouched.
                        // A lone group name for the old application clears its own XData group.
                        var buffer = new ResultBuffer(values);
                        buffer.Add(new TypedValue(1001, oldAppName));
                        // The false/true arguments do not open erased objects but do open entities
                        // on locked layers, so those entities are rewritten too.
                        entity = (Entity)tr.GetObject(id, OpenMode.ForWrite, false, true);
                        entity.XData = buffer;
                    }
                }

                // Without this commit the new RegApp record and all XData changes are discarded.
                tr.Commit();
            }
        }
    }
}
