/*
 * Wraps a Civil 3D profile and writes its vertical-table rows to a shared HTM object. The
 * constructor collects the profile's entities, in linked order, into ProfileEntityWrap items.
 * PlotVTable then emits a profile-name row, one row per entity, a final end-point row and an empty
 * row, each through AddVPlotLine. The entity wrappers advance the HTM object's PrevVElementIndex
 * and PrevVChainage counters as they plot. PlotVTable resets those counters to 1 and 0 afterwards,
 * so the next profile plotted through the same HTM object starts its numbering and chainage
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Utils;

namespace SyroVel.C3DData.Commands {
    public class AlignmentProfileWrap{
        private HTM htmJunct;
        private Profile profile;
        private List<ProfileEntityWrap> elements;
        public string Name => profile.Name;
        public int SubElementsCount => profile.Entities.Count;
        public AlignmentProfileWrap(Profile profile, HTM parent) {
            this.profile = profile;
            htmJunct = parent;
            CreateElements();
        }
        /// <summary>
        /// Builds the element list in the profile's linked order. A single entity is taken by
        /// index, and two entities by the first and last ids. With more, the loop follows
        /// EntityAfter from the first id until it reaches the last id, and the last entity is added
        /// separately because the loop stops before it. For example, with ids linked 5→9→2 and last
        /// id 2, the loop adds 5 and 9, and then 2 is added after the loop.
        /// </summary>
        private void CreateElements() {
            elements = new List<ProfileEntityWrap>();
            if (SubElementsCount == 0) return;
            ProfileEntityCollection peColl = profile.Entities;
            if (SubElementsCount == 1) {
                ProfileEntity pe = peColl[0];
                if (pe != null) elements.Add(new ProfileEntityWrap(pe, htmJunct));
            } else if (SubElementsCount == 2) {
                uint firstId = peColl.FirstEntity;
                uint lastId = peColl.LastEntity;
                ProfileEntity pe = peColl.EntityAtId(firstId);
                if (pe != null) elements.Add(new ProfileEntityWrap(pe, htmJunct));
                ProfileEntity pe_end = peColl.EntityAtId(lastId);
                if (pe_end != null) elements.Add(new ProfileEntityWrap(pe_end, htmJunct));
            } else {
                uint firstId = peColl.FirstEntity;
                uint lastId = peColl.LastEntity;
                uint id = firstId;
                while (id != lastId) {
                    ProfileEntity pe = peColl.EntityAtId(id);
                    if (pe != null) elements.Add(new ProfileEntityWrap(pe, htmJunct));
                    id = pe.EntityAfter;
                }
                ProfileEntity pe_end = peColl.EntityAtId(lastId);
                if (pe_end != null) elements.Add(new ProfileEntityWrap(pe_end, htmJunct));
            }
        }
        public void PlotVTable() {
            PlotProfileName();
            foreach (var el in elements)
                el.PlotVTable();
            // Both trailing rows are best-effort. A failure, such as reading the end elevation of
            // a profile with no entities, is ignored, so the rows already added stay and the
            // counters below are still reset.
            try {
                PlotLastVPoint();
            } catch (Exception) {
            }
            try {
                PlotEmptyVLine();
            } catch (Exception) {
            }
            htmJunct.PrevVElementIndex = 1;
            htmJunct.PrevVChainage = 0;
        }
        public void PlotLastVPoint() {
            PlotVLine vLine0 = new PlotVLine(PLOT_LINE_TYPE.VER_LAST);
            vLine0.Chainage = Numbers.Round(profile.Length, 3);
            // The end elevation is read from the last entity in linked order; for a profile
            // with no entities this throws, and the caller catches it.
            vLine0.Z = Numbers.Round(profile.Entities.EntityAtId(profile.Entities.LastEntity).EndElevation, 3);
            vLine0.TypeOfPoint = TYPE_OF_POINT.POE;
            htmJunct.AddVPlotLine( vLine0 );
        }
        public void PlotProfileName() {
            PlotVLine vLine0 = new PlotVLine(PLOT_LINE_TYPE.PROFILE_NAME);
            vLine0.ProfileName = Name;
            htmJunct.AddVPlotLine( vLine0 );
        }
        public void PlotEmptyVLine() {
            PlotVLine vLine0 = new PlotVLine(PLOT_LINE_TYPE.EMPTY);
            htmJunct.AddVPlotLine( vLine0 );
        }
    }
}
