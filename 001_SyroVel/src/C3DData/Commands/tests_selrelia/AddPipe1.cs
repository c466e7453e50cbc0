/*
 * Lets the user pick a 3D polyline and builds a Civil 3D pipe run along it. It reuses the pipe
 * network with a fixed name, or creates one and gives it the first parts list and possibly a
 * style. It takes the first pipe family, first structure family and the first size of each from
 * that network's parts list. It places one structure at each vertex, raised by half the pipe
 * diameter, and joins each pair of consecutive structures with a line pipe. Everything runs in one
 * transaction that is committed only after the last vertex is handled. A cancelled pick, a failed
 * check, a failed structure or an exception leaves it uncommitted, so nothing is kept, not even a
 * newly created network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Network = Autodesk.Civil.DatabaseServices.Network;
using PartDataField = Autodesk.Civil.DatabaseServices.PartDataField;
using DomainType = Autodesk.Civil.DatabaseServices.DomainType;
using PartFamily = Autodesk.Civil.DatabaseServices.Styles.PartFamily;
using PartSize = Autodesk.Civil.DatabaseServices.Styles.PartSize;
using PartsList = Autodesk.Civil.DatabaseServices.Styles.PartsList;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class AddPipe1 : IC3DCMD
    {
        public Version Version { get; set; } = new Version(2024, 1, 1);

        public void Execute()
        {
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;
            Database db = doc.Database;

            // Any return before Commit disposes the transaction without committing, which discards
            // every change made so far.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    var entityOptions = new PromptEntityOptions(StringTable.Get(80242));
                    // AutoCAD requires the reject message to be set before AddAllowedClass is
                    // called; otherwise AddAllowedClass throws. Passing false lets classes derived
                    // from Polyline3d be picked too.
                    entityOptions.SetRejectMessage(StringTable.Get(80292));
                    entityOptions.AddAllowedClass(typeof(Polyline3d), false);
                    PromptEntityResult entityResult = editor.GetEntity(entityOptions);
                    if (entityResult.Status != PromptStatus.OK)
                    {
                        return;
                    }

                    var polyline = (Polyline3d)tr.GetObject(entityResult.ObjectId, OpenMode.ForRead);
                    string networkName = StringTable.Get(80338);
                    Network network = null;

                    // Looks for a network whose name matches ignoring case, so "Abc" matches
                    // "ABC". The first match wins, and ObjectId.Null means no network has that
                    // name.
                    ObjectId networkId = civilDoc.GetPipeNetworkIds()
                        .Cast<ObjectId>()
                        .Select(id => tr.GetObject(id, OpenMode.ForRead) as Network)
                        .FirstOrDefault(n => string.Equals(n.Name, networkName, StringComparison.OrdinalIgnoreCase))
                        ?.ObjectId ?? ObjectId.Null;

                    if (networkId != ObjectId.Null)
                    {
                        // The network is opened for write because structures and pipes are added
                        // to it below.
                        network = tr.GetObject(networkId, OpenMode.ForWrite) as Network;
                        editor.WriteMessage(StringTable.Get(79294) + networkName + StringTable.Get(79316));
                    }
                    else
                    {
                        editor.WriteMessage(StringTable.Get(79340) + networkName + StringTable.Get(79364));
                        // Network.Create takes the name by ref, so newName holds whatever name it
                        // hands back, and that name is used in the message below.
                        string newName = networkName;
                        ObjectId newNetworkId = Network.Create(civilDoc, ref newName);
                        network = tr.GetObject(newNetworkId, OpenMode.ForWrite) as Network;

                        // First() throws if the drawing has no parts lists; the catch below
                        // reports that and the transaction is not committed.
                        ObjectId partsListId = civilDoc.Styles.PartsListSet.First();
                        network.PartsListId = partsListId;

                        ObjectId styleId = ObjectId.Null;
                        var namedObjects = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                        // Style lookup is optional: the network's style is set only if this
                        // named-objects entry exists and holds at least one entry, and then the
                        // first entry's id is used. Otherwise the network keeps the style it was
                        // created with.
                        if (namedObjects.Contains(StringTable.Get(79426)))
                        {
                            var styleDictionary = (DBDictionary)tr.GetObject(namedObjects.GetAt(StringTable.Get(79426)), OpenMode.ForRead);
                            if (styleDictionary.Count > 0)
                            {
                                styleId = styleDictionary.Cast<DBDictionaryEntry>().First().Value;
                                network.StyleId = styleId;
                            }
                        }

                        editor.WriteMessage(StringTable.Get(79294) + newName + StringTable.Get(79462));
                    }

                    // The parts list is read from the network, so an existing network keeps its
                    // own list and a new one uses the list assigned above.
                    var partsList = tr.GetObject(network.PartsListId, OpenMode.ForRead) as PartsList;

                    // Ids that do not open as a PartFamily become null through "as" and are
                    // dropped.
                    List<PartFamily> pipeFamilies = partsList.GetPartFamilyIdsByDomain(DomainType.Pipe)
                        .Cast<ObjectId>()
                        .Select(id => tr.GetObject(id, OpenMode.ForRead) as PartFamily)
                        .Where(fam => fam != null)
                        .ToList();

                    List<PartFamily> structureFamilies = partsList.GetPartFamilyIdsByDomain(DomainType.Structure)
                        .Cast<ObjectId>()
                        .Select(id => tr.GetObject(id, OpenMode.ForRead) as PartFamily)
                        .Where(fam => fam != null)
                        .ToList();

                    // Both a pipe family and a structure family are needed before anything is
                    // placed.
                    if (pipeFamilies.Count == 0 || structureFamilies.Count == 0)
                    {
                        editor.WriteMessage(StringTable.Get(79486));
                        return;
                    }

                    PartFamily pipeFamily = pipeFamilies.First();
                    ObjectId pipeFamilyId = pipeFamily.Id;
                    // Index 0 selects the family's first size, and that size is used for every
                    // pipe.
                    ObjectId pipeSizeId = pipeFamily[0];
                    var pipeSize = tr.GetObject(pipeSizeId, OpenMode.ForRead) as PartSize;
                    double pipeDiameter = GetPipeDiameter(pipeSize);
                    // GetPipeDiameter returns 0 when the size or its diameter field is missing, so
                    // the command stops before placing anything.
                    if (pipeDiameter <= 0d)
                    {
                        editor.WriteMessage(StringTable.Get(79582));
                        return;
                    }

                    PartFamily structureFamily = structureFamilies.First();
                    ObjectId structureFamilyId = structureFamily.Id;
                    ObjectId structureSizeId = structureFamily[0];

                    var points = new Point3dCollection();
                    // Points are taken in the polyline's vertex order, and that order sets which
                    // structures the pipes join.
                    foreach (ObjectId vertexId in polyline)
                    {
                        Point3d position = (tr.GetObject(vertexId, OpenMode.ForRead) as PolylineVertex3d).Position;
                        // Raises each vertex by half the diameter: a vertex at Z 10.0 with a
                        // diameter of 0.6 gives a point at Z 10.3.
                        var point = new Point3d(position.X, position.Y, position.Z + pipeDiameter / 2d);
                        points.Add(point);
                    }

                    for (int i = 0; i < points.Count; i++)
                    {
                        Point3d point = points[i];
                        ObjectId structureId = ObjectId.Null;
                        // The new id comes back through ref. Null means the structure was not
                        // added, and returning at that point discards all structures and pipes
                        // already added.
                        network.AddStructure(structureFamilyId, structureSizeId, point, 0d, ref structureId, false);
                        if (structureId == ObjectId.Null)
                        {
                            editor.WriteMessage($"{StringTable.Get(79682)}{point}");
                            return;
                        }

                        editor.WriteMessage($"{StringTable.Get(79750)}{point}");

                        // Each pipe runs from the previous point to the current one, so 4 vertices
                        // give 4 structures and 3 pipes.
                        if (i > 0)
                        {
                            var segment = new LineSegment3d(points[i - 1], point);
                            ObjectId pipeId = ObjectId.Null;
                            network.AddLinePipe(pipeFamilyId, pipeSizeId, segment, ref pipeId, false);
                            // A failed pipe is only reported; the loop goes on and the transaction
                            // is still committed.
                            if (pipeId != ObjectId.Null)
                            {
                                editor.WriteMessage($"{StringTable.Get(79794)}{segment.StartPoint}{StringTable.Get(79844)}{segment.EndPoint}");
                            }
                            else
                            {
                                editor.WriteMessage($"{StringTable.Get(79854)}{segment.StartPoint}{StringTable.Get(79844)}{segment.EndPoint}");
                            }
                        }
                    }

                    // Reached only when every vertex got a structure.
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // The message and stack trace go to the command line. The transaction is
                    // disposed without Commit, so nothing is kept.
                    editor.WriteMessage(StringTable.Get(79926) + ex.Message + StringTable.Get(6272) + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Scans the size's data fields in order and logs each one. It returns the value of the
        /// first field whose name matches exactly, case-sensitively, and whose value is a boxed
        /// double. A matching field that holds an int does not count, and a null size or no match
        /// gives 0.
        /// </summary>
        private double GetPipeDiameter(PartSize partSize)
        {
            if (partSize == null)
            {
                return 0d;
            }

            foreach (PartDataField field in partSize.SizeDataRecord.GetAllDataFields())
            {
                _logSrv.Write($"{StringTable.Get(80098)}{field.Description}{StringTable.Get(80128)}{field.Name}{StringTable.Get(7368)}{field.Value}{StringTable.Get(80148)}{field.ContextString}");
                if (field.Name.Equals(StringTable.Get(80184)) && field.Value is double value)
                {
                    _logSrv.Write($"{StringTable.Get(80194)}{value}");
                    return value;
                }
            }

            return 0d;
        }

        /// <summary>
        /// Writes to the active document's command line with a fixed prefix, so log lines appear
        /// beside the command's other messages.
        /// </summary>
        private static class _logSrv
        {
            public static void Write(string message)
            {
                AcadApp.DocumentManager.MdiActiveDocument.Editor.WriteMessage(StringTable.Get(89536) + message);
            }
        }
    }
}
