/*
 * Implements the AssocParameterCmd command, which reads or changes a named associative variable in
 * the network attached to the current space. The command first looks the name up without creating
 * anything. If the variable is found, it offers Get, Set or setEXpresSion; if not, it asks whether
 * to create the network and the variable. Lookup and creation go through the bool overload of
 * AddAssocParameter, which falls back to the string overload to build a new variable with
 * expression 1. The get and set helpers each open the variable in their own transaction and commit
 * it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Text;

namespace SyroVel.C3DData.Commands
{
    public class ShowTPCMD_V4
    {
        [CommandMethod("AssocParameterCmd")]
        public void AssocParameterCmd()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptStringOptions pso =
                new PromptStringOptions("\nEnter Assoc Parameter Name: ");
            // With spaces not allowed, pressing space ends the input, so the name is a single
            // word.
            pso.AllowSpaces = false;
            PromptResult pr = ed.GetString(pso);
            if (pr.Status != PromptStatus.OK)
                return;

            // Passing false means that a missing network and a missing variable both yield
            // ObjectId.Null, which leads to the create prompt below.
            ObjectId id = AddAssocParameter(db.CurrentSpaceId, pr.StringResult, false);
            if (id != ObjectId.Null)
            {
                PromptKeywordOptions pkop =
                    new PromptKeywordOptions("\nAssociate Parameter Operation: ");
                pkop.AllowNone = false;
                pkop.Keywords.Add("Get");
                pkop.Keywords.Add("Set");
                pkop.Keywords.Add("setEXpresSion");
                pkop.Keywords.Default = pkop.Keywords[0].LocalName;
                PromptResult pr2 = ed.GetKeywords(pkop);

                if (pr2.Status != PromptStatus.OK)
                    return;

                switch (pr2.StringResult)
                {
                    case "Get":
                        {
                            string name = String.Empty, expression = String.Empty;
                            ResultBuffer rb = null;
                            GetAssocParameter(id, ref name, ref rb, ref expression);
                            // The stored expression and the evaluated value are printed back to
                            // back with no separator between them.
                            ed.WriteMessage("\n" + name + " Value is: " + expression + "{0}", rb.AsArray()[0].Value.ToString());
                        }
                        break;
                    case "Set":
                        // Any exception from the update is swallowed and the prompt repeats. The
                        // loop exits without a change only when the prompt status is not OK.
                        while (true)
                        {
                            try
                            {
                                PromptStringOptions pso2 =
                                    new PromptStringOptions("\nEnter Value for Parameter: ");
                                PromptResult pr3 = ed.GetString(pso2);
                                if (pr3.Status != PromptStatus.OK)
                                    return;
                                // The entered text is passed as the new name; it is validated
                                // against the current expression and applied with SetName.
                                setAssocParameter(id, pr3.StringResult, true); break;
                            }
                            catch
                            {
                                ed.WriteMessage("\nUnsuccessful, input parameter valid value");
                                continue;
                            }
                        }
                        break;
                    case "setEXpresSion":
                        while (true)
                        {
                            try
                            {
                                PromptStringOptions pso3 =
                                    new PromptStringOptions("\nEnter Formula for Parameter: ");
                                PromptResult pr4 = ed.GetString(pso3);
                                if (pr4.Status != PromptStatus.OK)
                                    return;
                                // A null buffer is passed because it is used only when the entered
                                // formula is an empty string.
                                setAssocParameter2(id, null, pr4.StringResult); break;
                            }
                            catch
                            {
                                ed.WriteMessage("\nUnsuccessful, input valid value");
                                continue;
                            }
                        }
                        break;
                }
            }
            else
            {
                PromptKeywordOptions pkop =
                    new PromptKeywordOptions("\nAnnotative is false, Create Parameter on Annotation representation ralated: ");
                pkop.AllowNone = false;
                pkop.Keywords.Add("Yes");
                pkop.Keywords.Add("No");
                pkop.Keywords.Default = pkop.Keywords[0].LocalName;
                PromptResult pr3 = ed.GetKeywords(pkop);
                if (pr3.Status != PromptStatus.OK) return;
                if (pr3.StringResult == "No") return;
                // Calling with true creates the network for the current space if needed and adds
                // the variable with expression 1, or returns the existing variable if it is
                // already there.
                id = AddAssocParameter(db.CurrentSpaceId, pr.StringResult, true);
                ed.WriteMessage("\nTransfer to annotative {0}", id.ToString());
            }
        }
        /// <summary>
        /// Builds a new variable inside the network given by hostObjectId, which must be an
        /// AssocNetwork id. The variable is added to the database before AddAction because the
        /// action needs its ObjectId. It gets a Real value of 1.0 before the expression is set and
        /// evaluated into Value.
        /// </summary>
        private ObjectId AddAssocParameter(ObjectId hostObjectId, string varName, string varValue)
        {
            using (Transaction tr = hostObjectId.Database.TransactionManager.StartTransaction())
            {
                using AssocNetwork host = tr.GetObject(hostObjectId, OpenMode.ForWrite) as AssocNetwork;

                AssocVariable assocVariable = new AssocVariable();
                host.Database.AddDBObject(assocVariable);
                host.AddAction(assocVariable.ObjectId, true);

                string err = string.Empty;
                assocVariable.ValidateNameAndExpression(varName, varValue, ref err);

                assocVariable.SetName(varName, true);
                assocVariable.Value = new ResultBuffer(new TypedValue((int)DxfCode.Real, 1.0));
                string errorMessage = string.Empty;

                assocVariable.SetExpression(varValue, "", true, true, ref errorMessage, false);

                ResultBuffer result = new();
                assocVariable.EvaluateExpression(ref result);
                assocVariable.Value = result;
                tr.AddNewlyCreatedDBObject(assocVariable, true);
                tr.Commit();

                return assocVariable.ObjectId;
            }
        }

        /// <summary>
        /// Returns the id of the variable named varName in the network of hostObjectId. It returns
        /// ObjectId.Null when there is no network, or when there is no match and creation is off.
        /// An empty name throws InvalidInput before anything is opened.
        /// </summary>
        private ObjectId AddAssocParameter(ObjectId hostObjectId, string varName, bool createANewIfNoExisted)
        {
            if (varName.Length == 0) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput);
            ObjectId idAssocNetwork = AssocNetwork.GetInstanceFromObject(hostObjectId, createANewIfNoExisted, true, "");
            if (idAssocNetwork == ObjectId.Null) return ObjectId.Null;
            using (Transaction tr = hostObjectId.Database.TransactionManager.StartTransaction())
            {
                using AssocNetwork host = tr.GetObject(idAssocNetwork, OpenMode.ForRead) as AssocNetwork;
                foreach (ObjectId idAction in host.GetActions)
                {
                    if (idAction == ObjectId.Null) continue;
                    // Actions of other classes are skipped by checking the runtime class before
                    // opening, so only AssocVariable objects are read.
                    if (!idAction.ObjectClass.IsDerivedFrom(RXClass.GetClass(typeof(AssocVariable)))) continue;
                    AssocVariable assocVariable = tr.GetObject(idAction, OpenMode.ForRead) as AssocVariable;
                    // The first variable whose name matches exactly is returned, and the
                    // comparison is case-sensitive.
                    if (assocVariable?.Name == varName) return idAction;
                }
            }

            if (!createANewIfNoExisted) return ObjectId.Null;
            // The network id, not the space id, is passed on, so the new variable is placed in the
            // network found or created above.
            return AddAssocParameter(idAssocNetwork, varName, "1");
        }

        /// <summary>
        /// Opens the variable for read to validate the new name, then upgrades it to write only for
        /// SetName; fixName is passed through unchanged.
        /// </summary>
        private void setAssocParameter(ObjectId idAssocNetwork, string varName, bool fixName)
        {

            using (Transaction tr = idAssocNetwork.Database.TransactionManager.StartTransaction())
            {
                AssocVariable assocVariable = tr.GetObject(idAssocNetwork, OpenMode.ForRead) as AssocVariable;
                string err = string.Empty;
                assocVariable.ValidateNameAndExpression(varName, assocVariable.Expression, ref err);
                assocVariable.UpgradeOpen();
                assocVariable.SetName(varName, fixName);
                tr.Commit();
            }
        }

        /// <summary>
        /// With a formula, this validates it against the current name, sets it, evaluates it into a
        /// fresh buffer and stores that buffer as Value. With an empty string, it stores
        /// resultBuffer directly.
        /// </summary>
        private void setAssocParameter2(ObjectId idAssocNetwork, ResultBuffer resultBuffer, string varFormula)
        {
            using (Transaction tr = idAssocNetwork.Database.TransactionManager.StartTransaction())
            {
                AssocVariable assocVariable = tr.GetObject(idAssocNetwork, OpenMode.ForWrite) as AssocVariable;
                if (varFormula != string.Empty)
                {
                    string errMsg = string.Empty;
                    assocVariable.ValidateNameAndExpression(assocVariable.Name, varFormula, ref errMsg);
                    assocVariable.SetExpression(varFormula, "", true, true, ref errMsg, true);
                    ResultBuffer result = null;
                    assocVariable.EvaluateExpression(ref result);
                    assocVariable.Value = result;
                }
                else
                {
                    assocVariable.Value = resultBuffer;
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Fills all three ref arguments from the variable: its name, its freshly evaluated value
        /// and its expression text. The commit only ends the read-only transaction.
        /// </summary>
        private void GetAssocParameter(ObjectId idAssocNetwork, ref string varName, ref ResultBuffer resultBuffer, ref string varFormual)
        {
            using (Transaction tr = idAssocNetwork.Database.TransactionManager.StartTransaction())
            {
                AssocVariable assocVariable = tr.GetObject(idAssocNetwork, OpenMode.ForRead) as AssocVariable;
                varName = assocVariable.Name;
                assocVariable.EvaluateExpression(ref resultBuffer);
                varFormual = assocVariable.Expression;
                tr.Commit();
            }
        }
    }
}
