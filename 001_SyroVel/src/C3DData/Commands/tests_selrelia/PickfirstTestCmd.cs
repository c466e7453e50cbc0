using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;

using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Runtime;

namespace SyroVel.C3DData.Commands.tests_selrelia
{
    /// <summary>
    /// Command that runs LIST on the pre-selected objects, or asks for a selection when there are
    /// none.
    /// </summary>
    public class PickfirstTestCmd : IC3DCMD
    {
        public Version Version
        {
            get => _Version;
            set => _Version = value;
        }
        Version _Version = new Version(2024, 1, 1);

        public void Execute()
        {
            // Get a reference to the application's active document
            Document oDoc = Application.DocumentManager.MdiActiveDocument;
            // Get a reference to its editor
            Editor oEd = oDoc.Editor;
            // Evaluate the pickfirst selection
            try
            {
                // An Error status means no objects were selected before the command started.
                PromptSelectionResult oPSR = oEd.SelectImplied();
                // If there is no pickfirst selection then use
                // GetSelection to prompt for object selection
                if (oPSR.Status == PromptStatus.Error)
                {
                    // Define selection options
                    PromptSelectionOptions pso =
                      new PromptSelectionOptions();
                    // This text is shown only when the user has to be prompted for a selection.
                    pso.MessageForAdding = "Select objects to be settled.";
                    // Request objects to be selected in the drawing area
                    oPSR = oEd.GetSelection(pso);
                }
                else
                {
                    // Clear the selection set
                    oEd.SetImpliedSelection(new ObjectId[0]);
                }
                // If the prompt status is OK, objects were selected
                if (oPSR.Status == PromptStatus.OK)
                {
                    // Start a transaction
                    Transaction oTrans = oDoc.TransactionManager.StartTransaction();
                    // Only AutoCAD runtime exceptions are caught; other exceptions leave the
                    // transaction neither committed nor aborted.
                    try
                    {
                        // Step through the objects in the selection set
                        foreach (ObjectId oId in oPSR.Value.GetObjectIds())
                        {
                            // Open simple entity objects. List the subclass.
                            Entity oEnt =
                              ((Entity)oTrans.GetObject(oId, OpenMode.ForRead));

                            // This writes the entity's properties to the command line.
                            oEnt.List();

                            // The object is disposed while the transaction is still open, before
                            // commit.
                            oEnt.Dispose();
                        }
                        // Commit the transaction
                        oTrans.Commit();
                    }
                    // Catch the AutoCAD exception, report the error, and stop
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        oEd.WriteMessage(ex.Message);
                        // Aborting rolls back everything opened in this transaction.
                        oTrans.Abort();
                    }
                }
            }
            // Catch and display the exception
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                oEd.WriteMessage(ex.Message);
            }
        }

    }
}
