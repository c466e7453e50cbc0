/*
 * Wraps one alignment with its entities in order along the alignment, its profile views and its
 * profiles, all created in the constructor by reading database objects. PlotHTable writes a name
 * row, every entity's rows, an end-point row and an empty separator into the shared HTM. It then
 * resets HTM's horizontal counters so the next alignment restarts at element 1 and chainage 0.
 * PlotVTable hands each profile its turn.
 */
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using static SyroVel.C3DData.Commands.PlotLine;
using SyroVel.Utils;
using Exception = System.Exception;
using System.Collections.Generic;

namespace SyroVel.C3DData.Commands
{
    public class AlignmentWrap
    {
        private Alignment _alignment;
        private List<AlignmentEntityWrap> _entities;
        private List<AlignmentProfileViewWrap> _profileViews;
        private List<AlignmentProfileWrap> _profiles;
        private HTM _parent;

        public AlignmentWrap(Alignment alignment, HTM parent)
        {
            _alignment = alignment;
            _parent = parent;
            InitEntities();

            InitProfileViews();

            InitProfiles();
        }

        private void InitProfiles()
        {
            _profiles = new List<AlignmentProfileWrap>();
            foreach (ObjectId profileId in _alignment.GetProfileIds())
            {
                // The as-cast turns objects that are not profiles into null, and those are
                // skipped; GetObject needs a transaction open on the calling side.
                Profile profile = profileId.GetObject(OpenMode.ForRead) as Profile;
                if (profile == null) continue;
                _profiles.Add(new AlignmentProfileWrap(profile, _parent));
            }
        }

        private void InitProfileViews()
        {
            _profileViews = new List<AlignmentProfileViewWrap>();

            foreach (ObjectId profileViewId in _alignment.GetProfileViewIds())
            {
                ProfileView profileView = profileViewId.GetObject(OpenMode.ForRead) as ProfileView;
                if (profileView == null) continue;
                // Profile views are wrapped without the HTM parent, unlike the other wraps.
                _profileViews.Add(new AlignmentProfileViewWrap(profileView));
            }
        }

        private void InitEntities()
        {
            _entities = new List<AlignmentEntityWrap>();
            for (int i = 0; i < _alignment.Entities.Count; i++)
            {
                // GetEntityByOrder yields entities in their sequence along the alignment, which
                // the running chainage in HTM relies on.
                AlignmentEntity entity = _alignment.Entities.GetEntityByOrder(i);
                _entities.Add(new AlignmentEntityWrap(entity, _parent));
            }
        }
        public void PlotHTable()
        {
            PlotAlignmentName();

            foreach (var entity in _entities)
            {
                entity.PlotHTable();
            }
            PlotLastHPoint();
            PlotEmptyHLine();
            // Reset after the end row so that counters from this alignment never carry into the
            // next one; the end row itself does not use them.
            _parent.PrevHElementIndex = 1;
            _parent.PrevHChainage = 0;
        }

        public void PlotCTable()
        {
            foreach (CANTCurve canCurve in _alignment.CANTCurves)
            {
                var startStation = canCurve.StartStation;
                var endStation = canCurve.EndStation;
            }

            PlotAlignmentName();

            foreach (var entity in _entities)
            {
                entity.PlotCTable();
            }

            PlotLastHPoint();
            PlotEmptyHLine();
            _parent.PrevHElementIndex = 1;
            _parent.PrevHChainage = 0;
        }
        public void PlotVTable()
        {
            foreach (var profile in _profiles)
            {
                profile.PlotVTable();
            }
        }
        public void PlotLastHPoint()
        {
            try
            {
                PlotHLine plotLine = new PlotHLine(PLOT_LINE_TYPE.HOR_LAST);
                // The end row takes its chainage from the alignment length rather than from the
                // running total, and it has no element number or length.
                plotLine.Chainage = Numbers.Round(_alignment.Length, 3);
                plotLine.X = Numbers.Round(_alignment.EndPoint.X, 3);
                plotLine.Y = Numbers.Round(_alignment.EndPoint.Y, 3);
                plotLine.TypeOfPoint = TYPE_OF_POINT.POE;
                _parent.AddHPlotLine(plotLine);
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.Error(34) + ex.Message);
            }
        }

        public void PlotAlignmentName()
        {
            PlotHLine plotLine = new PlotHLine(PLOT_LINE_TYPE.ALIGNMENT_NAME);
            // HTM later marks the row right after this name row as the begin point.
            plotLine.AlignmentName = _alignment.Name;
            _parent.AddHPlotLine(plotLine);
        }
        public void PlotEmptyHLine()
        {
            // An EMPTY row becomes a blank merged separator line in the worksheet.
            PlotHLine plotLine = new PlotHLine(PLOT_LINE_TYPE.EMPTY);
            _parent.AddHPlotLine(plotLine);
        }
    }
}
