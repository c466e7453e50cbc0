using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    /// <summary>
    /// Helpers that collect viewports across the drawing's layouts.
    /// </summary>
    public  static  class ViewportUtils
    {
        /// <summary>
        /// Hae kaikki existing Viewporttit kaikilta Layouteilta
        /// </summary>
        /// <returns></returns>
        public static List<Viewport> GetAllPaperSpaceViewports()
        {
            List<Viewport> viewportList = new List<Viewport>();

            // Saadaan aktiivinen dokumentti
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // Aloita transaktio
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // Avaa kaikki BlockTableRecordit
                BlockTable bt = (BlockTable)tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);

                // Käy läpi kaikki BlockTableRecordit (joka sis. myös Paper Space -layoutit)
                foreach (ObjectId id in bt)
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);

                    // Tarkistetaan, että kyseessä on Paper Space Layout
                    if (btr.IsLayout && btr.Name != BlockTableRecord.ModelSpace)
                    {
                        // Haetaan jokainen objekti Paper Spacessa
                        foreach (ObjectId childId in btr)
                        {
                            // Tarkistetaan, onko objekti Viewport
                            if (childId.ObjectClass.DxfName == "VIEWPORT")
                            {
                                Viewport vp = tr.GetObject(childId, OpenMode.ForRead) as Viewport;
                                // Erased viewports are left out of the result.
                                if (vp != null && !vp.IsErased)
                                {
                                    viewportList.Add(vp);
                                }
                            }
                        }
                    }
                }

                tr.Commit();
            }

            return viewportList;
        }
    }
}
