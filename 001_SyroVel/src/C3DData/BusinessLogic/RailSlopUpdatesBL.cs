using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Services;
using System;
using System.Linq;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace SyroVel.C3DData.BusinessLogic
{
    /// <summary>
    /// Creating this class at once prompts for a corridor and reads the assembly parameters at
    /// every station of each baseline.
    /// </summary>
    public class RailSlopUpdatesBL
    {
        private const string errorGettingSubAssMessage = "Failed getting typed element by user";
        private readonly IC3DDataAccess civil3DDataAccess = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logService = App.GetService<ILogService>();

        public RailSlopUpdatesBL()
        {
            RailSlopUpdate();
        }

        private void RailSlopUpdate()
        {
            Autodesk.Civil.DatabaseServices.Corridor corridor = GetTypedElementByUser<Autodesk.Civil.DatabaseServices.Corridor>(OpenMode.ForRead, "corridor") as Autodesk.Civil.DatabaseServices.Corridor;

            if (corridor is null)
            {
                return;
            }

            foreach (var baseline in corridor.Baselines)
            {
                // Stations are read in sorted order for each baseline.
                var stations = baseline.SortedStations();
                foreach (var station in stations)
                {
                    var subass = baseline.GetAppliedAssemblyAtStation(station);
                    var appliedSubass = subass.GetAppliedSubassemblies();
                    // Applied subassemblies are taken by position: the parameter at index 1 of the
                    // first one, then the second and third; stations whose assembly lacks enough
                    // subassemblies or parameters are skipped.
                    if (appliedSubass.Count < 3)
                    {
                        continue;
                    }

                    var firstSubass = appliedSubass[0];
                    if (firstSubass.Parameters.Cast<object>().Count() < 2)
                    {
                        continue;
                    }

                    var railAngleName = firstSubass.Parameters[1].KeyName;
                    var railAngle = firstSubass.Parameters[1].ValueAsObject;
                    // The parse uses the current culture; a null or non-numeric value is not
                    // processed further.
                    bool isRailAngleNum = double.TryParse(railAngle?.ToString(), out double railAngleNum);

                    if (railAngle != null && isRailAngleNum)
                    {
                        var subass2 = appliedSubass[1];
                        var subass3 = appliedSubass[2];
                    }
                }

            }
        }

        /// <summary>
        /// Prompts the user to select one entity of the given type and returns it.
        /// </summary>
        /// <typeparam name="T">selected object type</typeparam>
        /// <param name="mode">For ex. open mode - forRead</param>
        /// <param name="objectTypeName">For ex. "Roadworks Subassembly"</param>
        /// <returns>The selected entity, or null if nothing was selected.</returns>
        public Entity GetTypedElementByUser<T>(OpenMode mode, string objectTypeName = "")
        {
            // Returns the selected entity, or null when the prompt does not end OK or the read
            // fails.
            Entity entity = null;

            try
            {
                using (Transaction tr = civil3DDataAccess.GetTransaction(out bool ownsTransaction, false))
                {
                    var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    CivilDocument civilDoc = CivilApplication.ActiveDocument;

                    var pointOptions = new PromptEntityOptions(@$"Select one {objectTypeName}:");
                    pointOptions.SetRejectMessage($"Only {objectTypeName} is allowed:");
                    pointOptions.AddAllowedClass(typeof(T), false);
                    var ppr = ed.GetEntity(pointOptions);
                    // A cancelled or failed prompt returns null before anything is opened.
                    if (ppr.Status != PromptStatus.OK)
                    {
                        return entity;
                    }

                    ObjectId objectId = ppr.ObjectId;
                    // The entity is returned after the transaction is disposed, so it is only
                    // usable while a caller's outer transaction is still open.
                    entity = tr.GetObject(objectId, mode) as Entity;

                    if (ownsTransaction)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Err($"Failed getting object" + ex.Message + ". \n");
            }

            return entity;
        }
    }
}
