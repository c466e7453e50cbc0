/*
 * Reads the active Civil 3D drawing to fill the collections each dialog starts from: alignments,
 * profiles, surfaces, sample line groups, point groups, text styles and layers, turned into models
 * keyed by name. Most loaders run their database reads through InTransaction and return whatever
 * the lambda returns. The private Alignments and PointGroupNames helpers gather lists that several
 * loaders then map to their own models. SetStationCtrlData is the one method here that takes a
 * view model, and it reports progress to it as it walks sample lines.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using SyroVel.C3DData.BL;
using SyroVel.C3DData.InputCmdData;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models;
using SyroVel.PL.Models.Common;
using SyroVel.PL.Models.ConvertAxis;
using SyroVel.PL.Models.FastProfiles;
using SyroVel.PL.Models.Junctions;
using SyroVel.PL.Models.PLine2Plof;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.PL.Models.RoadSlopeCalc;
using SyroVel.PL.Models.RotatePointsByAlignment;
using SyroVel.PL.Models.RotatePointsByObjects;
using SyroVel.PL.Models.StationCtrl;
using SyroVel.PL.ViewModels;
using System.Collections.ObjectModel;

namespace SyroVel.C3DData
{
    /// <summary>
    /// The loaders of the alignment, profile, corridor and COGO point dialogs: what the active
    /// drawing holds, by name.
    /// </summary>
    public partial class C3DDataAccess
    {
        /// <summary>The drawing's layers; no polyline is picked yet.</summary>
        public ConvertToAxisCollectionsM GetConvertToAxisData()
        {
            // The polyline list starts empty; only the layers come from the drawing.
            return new ConvertToAxisCollectionsM
            {
                LayerColl = new ObservableCollection<LayerM>(GetDrawingLayers()),
                PolylinesColl = new ObservableCollection<string>()
            };
        }

        /// <summary>Every alignment, none ticked, and every surface.</summary>
        public FastProfilesCollectionsM GetFastProfilesData()
        {
            var coll = new FastProfilesCollectionsM();
            // Every entry starts unticked, since IsChecked defaults to false.
            foreach (Alignment al in Alignments())
                coll.ProfilesColl.Add(new FastProfilesProfileM { AlignmentName = al.Name });
            // GetSurfaces is not filtered here, so every surface kind is offered, unlike the
            // annotation loader, which keeps only TIN surfaces.
            foreach (Surface surface in GetSurfaces())
                coll.SurfacesColl.Add(new SurfaceM(surface.Name));
            return coll;
        }

        /// <summary>Every alignment; no polyline is picked yet.</summary>
        public PLine2PlofCollectionsM GetPLine2PlofData()
        {
            var coll = new PLine2PlofCollectionsM();
            foreach (Alignment al in Alignments())
                coll.AlignmentColl.Add(new PLine2PlofAlignmentM(al.Name));
            return coll;
        }

        /// <summary>The drawing's text styles with their heights.</summary>
        public RoadElevationDefaultsM GetRoadElevationDefaults()
        {
            var defaults = new RoadElevationDefaultsM();
            // The collection is created outside the lambda and filled inside it, and InTransaction
            // hands back the lambda's return value.
            return InTransaction(t =>
            {
                foreach (ObjectId id in (TextStyleTable)t.GetObject(GetDatabase().TextStyleTableId, OpenMode.ForRead))
                {
                    var style = (TextStyleTableRecord)t.GetObject(id, OpenMode.ForRead);
                    // The style's TextSize and ObjectId are kept with its name.
                    defaults.TextStyleColl.Add(new TextStyleM { Name = style.Name, TextSize = style.TextSize, AutocadId = id });
                }
                return defaults;
            });
        }

        /// <summary>AutoCAD's colour dialog; null when it is cancelled.</summary>
        public ColorM SelectAutoCADColor() => AcadColorChooserM.SelectAutoCADColor();

        /// <summary>One item per alignment and each of its profiles.</summary>
        public RoadSlopeCalcCollectionsM GetRoadSlopeCalcData()
        {
            var coll = new RoadSlopeCalcCollectionsM { RoadSlopeCalcColl = new ObservableCollection<RoadSlopeCalcM>() };
            return InTransaction(t =>
            {
                // Nested loop: an alignment with two profiles adds two items, and one with no
                // profiles adds none.
                foreach (Alignment al in Alignments())
                    foreach (ObjectId id in al.GetProfileIds())
                        coll.RoadSlopeCalcColl.Add(new RoadSlopeCalcM(al.Name, ((Profile)t.GetObject(id, OpenMode.ForRead)).Name));
                return coll;
            });
        }

        /// <summary>The junction tree: each alignment, the alignments crossing it, the crossing
        /// points and the crossing alignment's profiles.</summary>
        public JunctionsSettingsM GetJunctionsData()
        {
            // The business logic gets a fresh settings model, and FindIntersectionPoints receives
            // a default Plane and the list from GetAllAlignments; its result is returned as is.
            var bl = new JunctionsBL(new JunctionsSettingsM());
            return InTransaction(t => bl.FindIntersectionPoints(new Plane(), bl.GetAllAlignments()));
        }

        /// <summary>Every alignment with the names of its sample line groups.</summary>
        public StationCtrlCollectionsM GetStationCtrlData()
        {
            var coll = new StationCtrlCollectionsM { AlignmentColl = new ObservableCollection<PL.Models.StationCtrl.AlignmentM>() };
            return InTransaction(t =>
            {
                // For each alignment the group names are read once and used twice: as the DataColl
                // entry keyed by the alignment's name, and as the group models of the alignment
                // item.
                foreach (Alignment al in Alignments())
                {
                    var groups = new List<string>();
                    foreach (ObjectId id in al.GetSampleLineGroupIds())
                        groups.Add(((SampleLineGroup)t.GetObject(id, OpenMode.ForRead)).Name);
                    coll.DataColl[al.Name] = groups;
                    coll.AlignmentColl.Add(new PL.Models.StationCtrl.AlignmentM(al.Name,
                        new ObservableCollection<StationCtrlSampleLineGroupM>(groups.Select(g => new StationCtrlSampleLineGroupM(g)))));
                }
                return coll;
            });
        }

        /// <summary>
        /// Goes through the sample lines of the chosen alignment's chosen group, showing the
        /// progress on the dialog's bar.
        /// </summary>
        public void SetStationCtrlData(StationCtrlSettingsM settings, StationCtrlVM vm)
        {
            // With no alignment selected, an empty name is looked up; ReadAlignment opens the
            // match for reading.
            Alignment? al = ReadAlignment(settings.SelectedAlignment?.Name ?? "", OpenMode.ForRead);
            // A missing alignment or a missing group ends the call before any transaction is
            // started.
            if (al == null || settings.SelectedSampleLineGroup == null) return;
            InTransaction(t =>
            {
                foreach (ObjectId groupId in al.GetSampleLineGroupIds())
                {
                    var group = (SampleLineGroup)t.GetObject(groupId, OpenMode.ForRead);
                    // Groups are matched by name only.
                    if (group.Name != settings.SelectedSampleLineGroup.Name) continue;
                    ObjectIdCollection lineIds = group.GetSampleLineIds();
                    // Progress is reported once per sample line with its 1-based position, so
                    // three lines give (3,1), (3,2) and (3,3).
                    for (int i = 0; i < lineIds.Count; i++)
                        vm.UpdateProgressBar(lineIds.Count, i + 1, false);
                }
            });
        }

        /// <summary>Every point group and every alignment.</summary>
        public RotatePointsByAlignmentCollectionsM GetRotatePointsByAlignmentData()
        {
            return new RotatePointsByAlignmentCollectionsM
            {
                PointGroupColl = new ObservableCollection<PL.Models.RotatePointsByAlignment.PointGroupM>(PointGroupNames().Select(n => new PL.Models.RotatePointsByAlignment.PointGroupM(n))),
                AlignmentColl = new ObservableCollection<RotateAlignment>(Alignments().Select(al => new RotateAlignment(al.Name)))
            };
        }

        /// <summary>Every point group.</summary>
        public RotatePointsByObjectsCollectionsM GetRotatePointsByObjectsData()
        {
            return new RotatePointsByObjectsCollectionsM
            {
                PointGroupColl = new ObservableCollection<PL.Models.RotatePointsByObjects.PointGroupM>(PointGroupNames().Select(n => new PL.Models.RotatePointsByObjects.PointGroupM(n)))
            };
        }

        /// <summary>
        /// ToList runs the query inside InTransaction, so the alignments are gathered before the
        /// lambda returns rather than enumerated later; OfType drops any object that is not an
        /// alignment.
        /// </summary>
        private IEnumerable<Alignment> Alignments()
        {
            return InTransaction(t => CivilApplication.ActiveDocument.GetAlignmentIds().Cast<ObjectId>().Select(id => t.GetObject(id, OpenMode.ForRead)).OfType<Alignment>().ToList());
        }

        private List<string> PointGroupNames()
        {
            var names = new List<string>();
            return InTransaction(t =>
            {
                // Names come from the Civil document's PointGroups collection, in that
                // collection's order.
                foreach (ObjectId id in CivilApplication.ActiveDocument.PointGroups)
                    names.Add(((PointGroup)t.GetObject(id, OpenMode.ForRead)).Name);
                return names;
            });
        }
    }
}
