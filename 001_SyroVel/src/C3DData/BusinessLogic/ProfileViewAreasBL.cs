/*
 * Asks the user to pick a profile view and prints its hatch areas on the command line.
 * Constructing the class runs FindAreas at once. FindAreas calls GetProfileViewsByUser and, when
 * exactly one view comes back, writes each hatch area's name and shape style, then each of its
 * criteria's boundary type and profile name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyroVel.C3DData.BusinessLogic
{
    public class ProfileViewAreasBL
    {
        private const string errorGettingPVMessage = "Failed getting profile view";
        private readonly IC3DDataAccess civil3DDataAccess = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logService = App.GetService<ILogService>();

        public ProfileViewAreasBL()
        {
            // The whole prompt-and-print sequence runs inside the constructor, so creating an
            // instance waits on the user's selection.
            FindAreas();
        }

        private void FindAreas()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            List<ProfileView> usersPVs = GetProfileViewsByUser(OpenMode.ForRead);

            // A failed selection leaves the list empty, and nothing is printed.
            if (usersPVs.Count == 1)
            {
                ProfileView pv = usersPVs[0];
                ed.WriteMessage("\n \n Hatched areas inside profileview:");

                foreach (ProfileHatchArea area in pv.HatchAreas)
                {
                    ed.WriteMessage("\n " + area.Name + " . Shape style: " + area.ShapeStyleName + "\n");
                    foreach (ProfileCriteria crit in area.Criteria)
                    {
                        ed.WriteMessage($" Criteria Type :{crit.BoundaryType.ToString()} - Surface {crit.ProfileName}");
                    }
                }
            }
        }

        /// <summary>
        /// Prompts the user to select one profile view from the drawing and returns it.
        /// </summary>
        public List<ProfileView> GetProfileViewsByUser(OpenMode mode)
        {
            List<ProfileView> locations = [];

            try
            {
                // The transaction is committed only when this call started it.
                using (Transaction tr = civil3DDataAccess.GetTransaction(out bool ownsTransaction, false))
                {
                    var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    CivilDocument civilDoc = CivilApplication.ActiveDocument;

                    var pointOptions = new PromptEntityOptions(@"Select one profile view ");
                    pointOptions.SetRejectMessage(@"Only profile views are allowed ");
                    pointOptions.AddAllowedClass(typeof(ProfileView), false);
                    var ppr = ed.GetEntity(pointOptions);
                    ObjectId objectId = ppr.ObjectId;
                    // The returned id is opened directly, and only a ProfileView result is added,
                    // so the list holds at most one view.
                    if (tr.GetObject(objectId, mode) is ProfileView { } profileView)
                    {
                        locations.Add(profileView);
                    }

                    civilDoc.Dispose();
                    if (ownsTransaction)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in prompting or opening is logged, and the list is returned as it
                // stood at that point.
                _logService.Err($"Failed getting profile view" + ex.Message + ". \n");
            }

            return locations;
        }
    }
}
