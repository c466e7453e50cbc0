using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    /// <summary>
    /// Places a 5 x 3 table of placeholder text at the world origin in model space.
    /// </summary>
    public class TableCreationCmd : IC3DCMD
    {
        private Version _version = new Version(2024, 1, 1);
        public Version Version { get => _version; set => _version = value; }

        public void Execute()
        {
            // Hae aktiivinen dokumentti
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Aloita lukutransaktio ModelSpacen selvittämiseksi
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Hae BlockTable ja sen ModelSpace-tietue
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Model space is opened for write because the table is appended to it.
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Luo uusi taulu
                Table table = new Table();

                // Aseta taulun sijainti (x=0, y=0, z=0)
                table.Position = new Point3d(0, 0, 0);

                // Aseta taulun koko (esim. 5 riviä ja 3 saraketta)
                int numRows = 5;
                int numColumns = 3;
                // The size must be set before cells are addressed. Indices below then run 0..4 by
                // 0..2.
                table.SetSize(numRows, numColumns);

                // Määrittele rivin korkeus ja sarakkeiden leveys
                table.SetRowHeight(3.0);     // Rivin korkeus
                // The single-argument calls apply to every row and column, giving roughly 45 x 15
                // units (3 x 15.0 wide, 5 x 3.0 tall).
                table.SetColumnWidth(15.0);  // Sarakkeiden leveys

                // Päivitä taulun ulkoasu
                table.GenerateLayout();

                // Täytä taulu vapaavalintaisilla arvoilla
                for (int row = 0; row < numRows; row++)
                {
                    for (int col = 0; col < numColumns; col++)
                    {
                        Cell cell = table.Cells[row, col];
                        // Labels are 1-based while indices are 0-based. For example, cell [0,2]
                        // reads "Row 1, Col 3".
                        cell.TextString = $"Row {row + 1}, Col {col + 1}";
                    }
                }

                // Lisää taulu ModelSpaceen
                ms.AppendEntity(table);
                // The table must be appended to the block before it is registered with the
                // transaction.
                tr.AddNewlyCreatedDBObject(table, true);

                // Commit muutokset
                tr.Commit();

                ed.WriteMessage("\nTable successfully named and placed at (0,0,0) in Model Space.");
            }
        }
    }
}
