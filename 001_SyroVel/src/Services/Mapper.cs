/*
 * Converts a Civil 3D corridor into a CorridorM view model that starts unselected, with one
 * AlignmentM per baseline whose alignment opens as an Alignment. A baseline whose alignment lookup
 * throws InvalidOperationException is skipped, and mapping carries on with the next baseline.
 */
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.RoadElevation;
using System;

namespace SyroVel.Services
{
    public static class Mapper
    {
        public static CorridorM Map(this Corridor obj)
        {
            var tmpCorrridor = new CorridorM()
            {
                Name = obj.Name,
                IsSelected = false
            };

            // AlignmentsColl follows baseline order, and two baselines sharing one alignment
            // produce two entries.
            foreach (var baseline in obj.Baselines)
            {
                try
                {
                    if (baseline.AlignmentId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is Alignment alignment)
                    {

                        if (alignment is not null)
                        {
                            AlignmentM tmpAlignment = new AlignmentM();
                            tmpAlignment.Name = alignment.Name;
                            // Stores the ObjectId, not the opened Alignment object.
                            tmpAlignment.AutocadId = baseline.AlignmentId;
                            tmpCorrridor.AlignmentsColl.Add(tmpAlignment);
                        }
                    }
                }
                catch (System.InvalidOperationException)
                {

                    continue;
                }



            }

            return tmpCorrridor;
        }
    }
}
