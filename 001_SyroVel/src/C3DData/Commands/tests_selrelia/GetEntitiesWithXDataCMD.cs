/*
 * Scans model space for entities that carry extended data and writes each match's type, handle and
 * xdata items to the command line. Execute walks the model space record inside one read-only
 * transaction and collects the ids of entities whose xdata buffer is not empty. For each match it
 * renders every item's type code and value through TypedValueValueToString. A final message
 * reports how many entities matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    public class GetEntitiesWithXDataCMD : IC3DCMD
    {
        public Version Version
        {
            get => _Version;
            set => _Version = value;
        }
        Version _Version = new Version(2024, 1, 1);


        public void Execute()
        {
            // Get the current document and database
            var acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;
            var acEd = acDoc.Editor;

            List<ObjectId> entIds = new List<ObjectId>();

            // Start a transaction
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                // Open the BlockTable for read
                var acBlkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);

                // Open the ModelSpace block record for read
                var acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                // Iterate through each entity in the drawing
                foreach (ObjectId acObjId in acBlkTblRec)
                {
                    // The as cast yields null for any record that is not an Entity, and those
                    // records are skipped.
                    var acEnt = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;
                    if (acEnt != null)
                    {
                        // Check if the entity has XData
                        if (acEnt.XData != null)
                        {
                            // Get the XData as a result buffer
                            var resultBuffer = acEnt.XData;
                            // Entities whose xdata buffer holds no items are neither counted nor
                            // printed.
                            if (resultBuffer.AsArray().Length != 0)
                            {
                                // Add EntityId to the list
                                entIds.Add(acObjId);

                                // This header is written once for each matching entity, before its
                                // items are listed.
                                acEd.WriteMessage($"Extracting xdata from {acEnt.GetType().Name} {acEnt.Handle}");

                                // Loop through the XData buffer and print only the values
                                foreach (var typedValue in resultBuffer.AsArray())
                                {
                                    // Print only the value
                                    var value = TypedValueValueToString(typedValue);
                                    acEd.WriteMessage($"TypeCode: {typedValue.TypeCode} Value: {value}");
                                }
                            }
                        }
                    }
                }
                // Commit the transaction
                acTrans.Commit();
            }

            // Display the number of entities found
            acEd.WriteMessage($"\nNumber of entities with XData: {entIds.Count}");
        }

        /// <summary>
        /// Formats a value by its DXF group code. Plain strings are returned as they are, and the
        /// application name gets a RegAppName prefix. Real and integer codes are cast to their
        /// stored type, and the world position code prints as a Point3d. Any other code falls back
        /// to the value's own ToString.
        /// </summary>
        private string TypedValueValueToString(TypedValue typedValue)
        {
            switch (typedValue.TypeCode)
            {
                case (int)DxfCode.ExtendedDataAsciiString:
                    // The as cast returns null, rather than throwing, when the value is not a
                    // string.
                    return typedValue.Value as string;
                case (int)DxfCode.ExtendedDataRegAppName:
                    return "RegAppName: "+ (typedValue.Value as string);
                case (int)DxfCode.ExtendedDataReal:
                    return ((double)typedValue.Value).ToString();
                case (int)DxfCode.ExtendedDataInteger16:
                    return ((short)typedValue.Value).ToString();
                case (int)DxfCode.ExtendedDataInteger32:
                    return ((int)typedValue.Value).ToString();
                case (int)DxfCode.ExtendedDataXCoordinate:
                    // This code stores a whole Point3d, so it is cast and printed as one value,
                    // for example (1,2,3).
                    return ((Point3d)typedValue.Value).ToString();
                default:
                    return typedValue.Value.ToString();
            }

        }

    }
}
