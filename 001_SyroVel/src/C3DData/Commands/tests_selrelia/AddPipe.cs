/*
 * Turns a picked 3D polyline into a Civil 3D pipe network, with one structure at each vertex and a
 * straight pipe between each pair of neighbouring vertices. Execute does all the work in one
 * transaction. It reuses or creates the network named "AutoPipeNetwork" and takes the first pipe
 * family and the first structure family from that network's parts list, using the first size of
 * each. It reads the pipe size's m_Size field as the diameter and raises every vertex by half of
 * it. Changes persist only if the whole loop reaches the commit.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using PolylineVertex3d = Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class AddPipe : IC3DCMD
    {
        public System.Version Version { get; set; } = new(2024, 1, 1);

        public void Execute()
        {
            var civDoc = CivilApplication.ActiveDocument;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;
            var db = doc.Database;

            // The transaction is disposed when Execute exits. Any return or exception before the
            // commit therefore discards everything, including a newly created network.
            using var tr = db.TransactionManager.StartTransaction();
            try
            {
                // 1. Pick Polyline3d
                var opts = new PromptEntityOptions("\nSelect 3D polyline (with elevations): ");
                opts.SetRejectMessage("\nThat is not a Polyline3d!");
                opts.AddAllowedClass(typeof(Polyline3d), false);

                var res = editor.GetEntity(opts);
                // A cancelled or rejected pick leaves before anything is read or written.
                if (res.Status != PromptStatus.OK) return;

                var poly3d = (Polyline3d)tr.GetObject(res.ObjectId, OpenMode.ForRead);

                // 2. Ensure network exists
                string networkName = "AutoPipeNetwork";
                Autodesk.Civil.DatabaseServices.Network? network = null;
                // Networks are matched by name, ignoring case, and the first match wins. Ids that
                // do not open as a Network are skipped, and no match yields ObjectId.Null.
                var networkId = civDoc.GetPipeNetworkIds()
                    .Cast<ObjectId>()
                    .Select(id => tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network)
                    .FirstOrDefault(n => n != null && string.Equals(n.Name, networkName, StringComparison.OrdinalIgnoreCase))?.ObjectId
                    ?? ObjectId.Null;

                if (networkId != ObjectId.Null)
                {
                    network = tr.GetObject(networkId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Network;
                    editor.WriteMessage($"\nUsing existing network '{networkName}'.");
                }
                else
                {
                    editor.WriteMessage($"\nCreating new network '{networkName}'...");
                    string localName = networkName;
                    // The name is passed by ref, so localName holds whatever name the call leaves
                    // there. The completion message reports that value, not networkName.
                    networkId = Autodesk.Civil.DatabaseServices.Network.Create(civDoc, ref localName);
                    network = tr.GetObject(networkId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Network;

                    // Assign first PartsList
                    var partsListId = civDoc.Styles.PartsListSet.First();
                    // First() throws when the document has no parts lists; the catch block then
                    // reports the error and nothing is committed.
                    network.PartsListId = partsListId;

                    // Assign first valid style from NamedObjectsDictionary
                    ObjectId styleId = ObjectId.Null;
                    var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                    // If the style dictionary is missing or empty, no style is set, but the
                    // "created with style" message is still printed.
                    if (nod.Contains("AeccNetworkStyle"))
                    {
                        var styleDict = (DBDictionary)tr.GetObject(nod.GetAt("AeccNetworkStyle"), OpenMode.ForRead);
                        if (styleDict.Count > 0)
                        {
                            styleId = styleDict.Cast<DBDictionaryEntry>().First().Value;
                            network.StyleId = styleId;
                        }
                    }

                    editor.WriteMessage($"\nNetwork '{localName}' created with style.");
                }

                // 3. Parts
                var pList = tr.GetObject(network.PartsListId, OpenMode.ForRead) as PartsList;
                // Only ids that open as PartFamily are kept, so a family that fails the cast does
                // not count toward the emptiness check below.
                var pipeFamilies = pList.GetPartFamilyIdsByDomain(DomainType.Pipe)
                    .Cast<ObjectId>()
                    .Select(id => tr.GetObject(id, OpenMode.ForRead) as PartFamily)
                    .Where(fam => fam != null)
                    .ToList();

                var structFamilies = pList.GetPartFamilyIdsByDomain(DomainType.Structure)
                    .Cast<ObjectId>()
                    .Select(id => tr.GetObject(id, OpenMode.ForRead) as PartFamily)
                    .Where(fam => fam != null)
                    .ToList();

                if (pipeFamilies.Count == 0 || structFamilies.Count == 0)
                {
                    editor.WriteMessage("\nNo valid PartsList with pipes/structures found!");
                    return;
                }

                var pipeFamily = pipeFamilies.First();
                if (pipeFamily == null) return;

                var pipeFamilyId = pipeFamily.Id;
                // The indexer gives the id of the family's first size, which is used for every
                // pipe.
                var pipeSizeId = pipeFamily[0];
                var pipeSize = tr.GetObject(pipeSizeId, OpenMode.ForRead) as PartSize;

                // Get pipe diameter
                double pipeDiameter = GetPartSizePropertyValue(pipeSize);
                // Zero comes back when the size is null, has no m_Size field, or holds a
                // non-double value there.
                if (pipeDiameter <= 0)
                {
                    editor.WriteMessage("\nNo valid diameter found for pipe part!");
                    return;
                }

                var structFamily = structFamilies.First();
                if (structFamily == null) return;

                var structFamilyId = structFamily.Id;
                var structSizeId = structFamily[0];

                // 4. Shift vertices by radius in Z
                var points = new Point3dCollection();
                // Enumerating a Polyline3d yields its vertex ids. For example, a vertex at Z = 100
                // with a diameter of 0.6 is placed at Z = 100.3, so the pipe's invert sits on the
                // polyline.
                foreach (ObjectId vId in poly3d)
                {
                    var v = tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d;
                    if (v == null) continue;

                    var pos = v.Position;
                    var elevatedPos = new Point3d(pos.X, pos.Y, pos.Z + (pipeDiameter / 2.0));
                    points.Add(elevatedPos);
                }

                // 5. Add structures along polyline
                for (int i = 0; i < points.Count; i++)
                {
                    var pt = points[i];

                    ObjectId structId = ObjectId.Null;
                    // Each structure uses rotation 0 and the first structure size. The new id
                    // comes back through the ref argument, and a Null id ends the command without
                    // committing.
                    network.AddStructure(structFamilyId, structSizeId, pt, 0.0, ref structId, false);
                    if (structId == ObjectId.Null)
                    {
                        editor.WriteMessage($"\n⚠️ Structure insertion failed at {pt}");
                        return;
                    }
                    editor.WriteMessage($"\n✅ Structure inserted at {pt}");

                    // 6. Connect with pipes
                    if (i > 0)
                    {
                        // The pipe runs from the previous structure's point to this one. A
                        // polyline with n vertices therefore gives n structures and n − 1 pipes.
                        var seg = new LineSegment3d(points[i - 1], pt);
                        ObjectId pipeId = ObjectId.Null;
                        network.AddLinePipe(pipeFamilyId, pipeSizeId, seg, ref pipeId, false);

                        // A failed pipe is only reported, and the loop goes on with the next
                        // vertex.
                        if (pipeId != ObjectId.Null)
                        {
                            editor.WriteMessage($"\n✅ Pipe created between {seg.StartPoint} and {seg.EndPoint}");
                        }
                        else
                        {
                            editor.WriteMessage($"\n⚠️ Failed to create pipe between {seg.StartPoint} and {seg.EndPoint}");
                        }
                    }
                }

                tr.Commit();
            }
            catch (System.Exception ex)
            {
                // The message and stack trace go to the command line, and the transaction is
                // disposed without a commit.
                editor.WriteMessage($"\nError: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Lists the families with their indices and asks for an index limited to 0 through Count −
        /// 1, defaulting to 0. It returns the chosen family, or null if the prompt is not answered
        /// with OK.
        /// </summary>
        private PartFamily? SelectFamily(List<PartFamily> families, Editor editor, string type)
        {
            editor.WriteMessage($"\nAvailable {type} families:");
            for (int i = 0; i < families.Count; i++)
            {
                editor.WriteMessage($"\n[{i}] {families[i].Name}");
            }

            var promptOpts = new PromptIntegerOptions($"\nSelect {type} family index: ")
            {
                LowerLimit = 0,
                UpperLimit = families.Count - 1,
                DefaultValue = 0
            };

            var intRes = editor.GetInteger(promptOpts);
            if (intRes.Status != PromptStatus.OK) return null;

            return families[intRes.Value];
        }

        /// <summary>
        /// Writes to the active document's editor with an "[AddPipe]" prefix and adds no newline of
        /// its own.
        /// </summary>
        private static class _logSrv {
            public static void Log(string a) {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"[AddPipe] {a}");
            }
        }

        /// <summary>
        /// Reads the Diameter or Size property from a PartSize.
        /// </summary>
        private double GetPartSizePropertyValue(PartSize size)
        {
            if (size == null) return 0.0;

            // Every field is logged before it is checked. The first field named exactly "m_Size"
            // (compared case-sensitively) whose value is a double decides the result.
            foreach (PartDataField field in size.SizeDataRecord.GetAllDataFields())
            {
                _logSrv.Log($"PROP: {field.Description} | Name: {field.Name} | Value: {field.Value} | Context: {field.ContextString}");

                if (field.Name.Equals("m_Size"))
                {
                    if (field.Value is double d)
                    {
                        _logSrv.Log($"✅ Found m_Size = {d}");
                        return d;
                    }
                }
            }

            return 0.0;
        }
    }
}
