// Stand-in for Civil 3D alignments, profiles, profile views, sample lines, sections and section views
// (Autodesk.Civil.DatabaseServices): not the real API. An alignment is a chain of lines and arcs with
// station and offset worked out along it (offsets positive to the right); a profile is a chain of
// entities (tangents, vertical curves) between points of station and elevation; views map station
// (or offset) and elevation onto the drawing from their lower-left corner.
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Newtonsoft.Json;

namespace Autodesk.Civil.DatabaseServices
{
    public enum AlignmentType { Centerline = 1, Offset = 2, CurbReturn = 3, Utility = 4, Rail = 5, Miscellaneous = 6 }
    public enum AlignmentSubEntityType { Line = 0, Arc = 1, Spiral = 2 }
    public enum ProfileEntityType { None = 0, Tangent = 1, Circular = 2, ParabolaSymmetric = 3, ParabolaAsymmetric = 4 }
    public enum SampleLineVertexSideType { Left = 0, Center = 1, Right = 2 }

    /// <summary>How an alignment is made from a polyline.</summary>
    public partial class PolylineOptions
    {
        public ObjectId PlineId { get; set; }
        public bool AddCurvesBetweenTangents { get; set; }
        public bool EraseExistingEntities { get; set; }
    }

    public partial class Alignment : Feature
    {
        public List<AlignmentSubEntity> Segments { get; set; } = new List<AlignmentSubEntity>();
        public double StartingStation { get; set; }
        public double StationIndexIncrement { get; set; }
        public AlignmentType AlignmentType { get; set; } = AlignmentType.Centerline;
        public List<CANTCurve> CANTCurves { get; set; } = new List<CANTCurve>();

        [JsonIgnore] public double EndingStation => StartingStation + Length;
        [JsonIgnore] public AlignmentEntityCollection Entities => new AlignmentEntityCollection(this);

        /// <summary>The alignment's path as a curve (here the alignment itself).</summary>
        [JsonIgnore] public Curve BaseCurve => this;

        internal override IList<Point3d> Outline()
        {
            var pts = new List<Point3d>();
            foreach (var s in Segments)
            {
                var chain = s.Points();
                pts.AddRange((pts.Count == 0 ? chain : chain.Skip(1)).Select(p => new Point3d(p.X, p.Y, 0)));
            }
            return pts;
        }

        /// <summary>Makes an alignment from a polyline's lines and arcs (bulges), in model space.</summary>
        public static ObjectId Create(CivilDocument document, PolylineOptions polylineOptions, string alignmentName, string siteName, string layerName, string styleName, string labelSetName)
        {
            // siteName, labelSetName and AddCurvesBetweenTangents are ignored here. Civil 3D
            // places the alignment in the named site, applies the label set, and can insert curves
            // where tangents meet.
            var db = document.Database;
            var pline = (Polyline)polylineOptions.PlineId.Open(OpenMode.ForRead);
            if (document.GetAlignmentIds().Cast<ObjectId>().Any(id => ((Alignment)id.Open(OpenMode.ForRead)).Name == alignmentName))
                throw new ArgumentException($"An alignment named {alignmentName} exists.");
            var alignment = new Alignment { Name = alignmentName, Layer = EnsureLayer(db, layerName), StyleId = document.Styles.AlignmentStyles[styleName] };
            int n = pline.NumberOfVertices;
            for (int i = 0; i < (pline.Closed ? n : n - 1); i++)
            {
                var a = pline.GetPoint2dAt(i);
                var b = pline.GetPoint2dAt((i + 1) % n);
                alignment.Segments.Add(AlignmentSubEntity.From(a, b, pline.GetBulgeAt(i)));
            }
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).Open(OpenMode.ForWrite);
            var id = ms.AppendEntity(alignment);
            if (polylineOptions.EraseExistingEntities) pline.Erase();
            return id;
        }

        internal static string EnsureLayer(Database db, string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return ((LayerTableRecord)db.Clayer.Open(OpenMode.ForRead)).Name;
            var layers = (LayerTable)db.LayerTableId.Open(OpenMode.ForWrite);
            if (!layers.Has(layerName)) layers.Add(new LayerTableRecord { Name = layerName });
            return layerName;
        }

        public void StationOffset(double easting, double northing, ref double station, ref double offset) => StationOffset(easting, northing, 0, ref station, ref offset);

        /// <summary>Station and offset (positive to the right) of a point beside the alignment.</summary>
        public void StationOffset(double easting, double northing, double tolerance, ref double station, ref double offset)
        {
            // Station and offset are measured on the outline, where each arc is a chain of chords
            // of at most half a degree. Civil 3D measures along the true arcs (and spirals), so
            // results near curves differ slightly from it.
            var pts = Outline();
            var p = new Point3d(easting, northing, 0);
            double best = double.MaxValue, run = 0;
            bool found = false;
            for (int i = 1; i < pts.Count; i++)
            {
                var d = pts[i] - pts[i - 1];
                double len = d.Length;
                if (len == 0) continue;
                double t = (p - pts[i - 1]).DotProduct(d) / (len * len);
                bool inside = t >= -tolerance / len && t <= 1 + tolerance / len;
                t = Math.Max(0, Math.Min(1, t));
                var q = pts[i - 1] + d * t;
                double dist = q.DistanceTo(p);
                if (inside && dist < best)
                {
                    best = dist;
                    found = true;
                    station = StartingStation + run + t * len;
                    double cross = d.X * (p.Y - pts[i - 1].Y) - d.Y * (p.X - pts[i - 1].X);
                    offset = cross > 0 ? -dist : dist;
                }
                run += len;
            }
            if (!found) throw new PointNotOnEntityException("The point is beyond the ends of the alignment.");
        }

        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            double bearing = 0;
            PointLocation(station, offset, 0, ref easting, ref northing, ref bearing);
        }

        /// <summary>The point at a station and offset (to the right), and the alignment's bearing there.</summary>
        public void PointLocation(double station, double offset, double tolerance, ref double easting, ref double northing, ref double bearing)
        {
            double along = station - StartingStation;
            if (along < -tolerance || along > Length + tolerance) throw new ArgumentException("The station is outside the alignment.");
            var pts = Outline();
            double run = 0;
            along = Math.Max(0, Math.Min(Length, along));
            for (int i = 1; i < pts.Count; i++)
            {
                var d = pts[i] - pts[i - 1];
                double len = d.Length;
                if (len == 0) continue;
                if (run + len >= along || i == pts.Count - 1)
                {
                    var on = pts[i - 1] + d * ((along - run) / len);
                    var u = d / len;
                    easting = on.X + u.Y * offset;
                    northing = on.Y - u.X * offset;
                    bearing = (Math.Atan2(u.Y, u.X) + 2 * Math.PI) % (2 * Math.PI);
                    return;
                }
                run += len;
            }
        }

        private ObjectIdCollection Related<T>(Func<T, ObjectId> alignmentOf) where T : AutoCAD.DatabaseServices.DBObject
            => new ObjectIdCollection(Civil.IdsOf<T>().Cast<ObjectId>().Where(id => alignmentOf((T)id.Open(OpenMode.ForRead)) == ObjectId).ToArray());

        public ObjectIdCollection GetProfileIds() => Related<Profile>(p => p.AlignmentId);
        public ObjectIdCollection GetProfileViewIds() => Related<ProfileView>(v => v.AlignmentId);
        public ObjectIdCollection GetSampleLineGroupIds() => Related<SampleLineGroup>(g => g.AlignmentId);
    }

    public partial class CANTCurve
    {
        public double StartStation { get; set; }
        public double EndStation { get; set; }
    }

    public partial class AlignmentEntityCollection : IEnumerable<AlignmentEntity>
    {
        private readonly Alignment alignment;
        internal AlignmentEntityCollection(Alignment alignment) { this.alignment = alignment; }

        public int Count => alignment.Segments.Count;
        public AlignmentEntity this[int index] => GetEntityByOrder(index);
        public AlignmentEntity GetEntityByOrder(int order) => new AlignmentEntity(alignment.Segments[order], order + 1);

        public IEnumerator<AlignmentEntity> GetEnumerator() => Enumerable.Range(0, Count).Select(GetEntityByOrder).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An entity of an alignment: here each is one line, arc or spiral.</summary>
    public partial class AlignmentEntity
    {
        private readonly AlignmentSubEntity sub;
        internal AlignmentEntity(AlignmentSubEntity sub, int id) { this.sub = sub; EntityId = id; }

        public int EntityId { get; }
        public int SubEntityCount => 1;
        /// <summary>
        /// Each entity holds exactly one sub-entity here. In Civil 3D a single alignment entity,
        /// such as a spiral-curve-spiral group, can hold several.
        /// </summary>
        public AlignmentSubEntity this[int index] => index == 0 ? sub : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public abstract partial class AlignmentSubEntity
    {
        public Point2d StartPoint { get; set; }
        public Point2d EndPoint { get; set; }
        [JsonIgnore] public abstract AlignmentSubEntityType SubEntityType { get; }
        [JsonIgnore] public virtual double Length => StartPoint.GetDistanceTo(EndPoint);

        internal virtual IEnumerable<Point2d> Points() => new[] { StartPoint, EndPoint };

        internal static AlignmentSubEntity From(Point2d a, Point2d b, double bulge)
        {
            if (Math.Abs(bulge) < 1e-12) return new AlignmentSubEntityLine { StartPoint = a, EndPoint = b };
            double angle = 4 * Math.Atan(bulge), chord = a.GetDistanceTo(b);
            double radius = chord / (2 * Math.Sin(Math.Abs(angle) / 2));
            var n = new Vector2d(-(b.Y - a.Y) / chord, (b.X - a.X) / chord);
            var center = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2) + n * (radius * Math.Cos(angle / 2) * Math.Sign(bulge));
            return new AlignmentSubEntityArc { StartPoint = a, EndPoint = b, CenterPoint = center, Radius = radius, Clockwise = bulge < 0 };
        }
    }

    public partial class AlignmentSubEntityLine : AlignmentSubEntity
    {
        public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Line;
        /// <summary>The bearing of the line (radians from east, counter-clockwise).</summary>
        [JsonIgnore] public double Direction => (Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X) + 2 * Math.PI) % (2 * Math.PI);
    }

    public partial class AlignmentSubEntityArc : AlignmentSubEntity
    {
        public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Arc;
        public Point2d CenterPoint { get; set; }
        public double Radius { get; set; }
        public bool Clockwise { get; set; }

        private double Sweep
        {
            get
            {
                double a0 = Math.Atan2(StartPoint.Y - CenterPoint.Y, StartPoint.X - CenterPoint.X), a1 = Math.Atan2(EndPoint.Y - CenterPoint.Y, EndPoint.X - CenterPoint.X);
                double sweep = Clockwise ? a0 - a1 : a1 - a0;
                return sweep <= 0 ? sweep + 2 * Math.PI : sweep;
            }
        }

        public override double Length => Radius * Sweep;

        internal override IEnumerable<Point2d> Points()
        {
            double a0 = Math.Atan2(StartPoint.Y - CenterPoint.Y, StartPoint.X - CenterPoint.X), sweep = Sweep * (Clockwise ? -1 : 1);
            int steps = Math.Max(4, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 360)));
            for (int i = 0; i <= steps; i++)
                yield return i == 0 ? StartPoint : i == steps ? EndPoint : new Point2d(CenterPoint.X + Radius * Math.Cos(a0 + sweep * i / steps), CenterPoint.Y + Radius * Math.Sin(a0 + sweep * i / steps));
        }
    }

    /// <summary>A spiral, kept by its ends and its parameter A (followed along its chord here).</summary>
    public partial class AlignmentSubEntitySpiral : AlignmentSubEntity
    {
        public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Spiral;
        public double A { get; set; }
    }

    public enum FeatureLinePointType { PIPoint = 0, ElevationPoint = 1, AllPoints = 2 }

    /// <summary>A feature line: 3D points, each either a PI (a corner) or an elevation point.</summary>
    public partial class FeatureLine : Feature
    {
        public List<Point3d> Points { get; set; } = new List<Point3d>();
        public List<bool> IsPI { get; set; } = new List<bool>();

        internal override IList<Point3d> Outline() => Points;

        /// <summary>A feature line from a polyline's vertices (all PI points), on its layer.</summary>
        public static ObjectId Create(string featureLineName, ObjectId curveId)
        {
            var curve = (Curve)curveId.Open(OpenMode.ForRead);
            var line = new FeatureLine { Name = featureLineName, Layer = curve.Layer, Closed = curve.Closed };
            var vertices = curve is Polyline p ? Enumerable.Range(0, p.NumberOfVertices).Select(p.GetPoint3dAt).ToList() : curve.Outline().ToList();
            line.Points.AddRange(vertices);
            line.IsPI.AddRange(vertices.Select(v => true));
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(curveId.Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(line);
        }

        public Point3dCollection GetPoints(FeatureLinePointType type)
            => new Point3dCollection(Points.Where((p, i) => type == FeatureLinePointType.AllPoints || (type == FeatureLinePointType.PIPoint) == IsPI[i]).ToArray());
    }

    /// <summary>A profile: its entities follow each other in station; elevations are read off them.</summary>
    public partial class Profile : Feature
    {
        public ObjectId AlignmentId { get; set; }
        public List<ProfileEntity> Items { get; set; } = new List<ProfileEntity>();

        [JsonIgnore] public ProfileEntityCollection Entities => new ProfileEntityCollection(this);
        [JsonIgnore] public double StartingStation => Items.Count == 0 ? 0 : Items.Min(e => e.StartStation);
        [JsonIgnore] public double EndingStation => Items.Count == 0 ? 0 : Items.Max(e => e.EndStation);
        [JsonIgnore] public override double Length => EndingStation - StartingStation;

        public double ElevationAt(double station)
        {
            var e = Items.FirstOrDefault(x => station >= x.StartStation - 1e-9 && station <= x.EndStation + 1e-9);
            if (e == null) throw new ArgumentException($"Station {station} is outside the profile.");
            return e.ElevationAt(station);
        }

        private static ObjectId Add(Profile profile, ObjectId alignmentId, ObjectId layerId)
        {
            var db = alignmentId.Database;
            profile.AlignmentId = alignmentId;
            profile.Layer = layerId.IsValid ? ((LayerTableRecord)layerId.Open(OpenMode.ForRead)).Name : null;
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).Open(OpenMode.ForWrite);
            return ms.AppendEntity(profile);
        }

        /// <summary>An empty layout profile; its entities are added to it.</summary>
        public static ObjectId CreateByLayout(string profileName, ObjectId alignmentId, ObjectId layerId, string styleName, string labelSetName)
        {
            var doc = CivilDocument.GetCivilDocument(alignmentId.Database);
            return Add(new Profile { Name = profileName, StyleId = doc.Styles.ProfileStyles[styleName] }, alignmentId, layerId);
        }

        public static ObjectId CreateByLayout(string profileName, ObjectId alignmentId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
            => Add(new Profile { Name = profileName, StyleId = styleId }, alignmentId, layerId);

        /// <summary>The surface's ground along the alignment: sampled at every unit of station (and the ends)
        /// where the surface is, joined by tangents.</summary>
        public static ObjectId CreateFromSurface(string profileName, ObjectId alignmentId, ObjectId surfaceId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            var alignment = (Alignment)alignmentId.Open(OpenMode.ForRead);
            var surface = (Surface)surfaceId.Open(OpenMode.ForRead);
            var profile = new Profile { Name = profileName, StyleId = styleId };
            var samples = new List<Point2d>();
            int count = (int)Math.Ceiling(alignment.Length);
            for (int i = 0; i <= count; i++)
            {
                double station = Math.Min(alignment.StartingStation + i, alignment.EndingStation), x = 0, y = 0;
                alignment.PointLocation(station, 0, ref x, ref y);
                try { samples.Add(new Point2d(station, surface.FindElevationAtXY(x, y))); }
                catch (PointNotOnEntityException) { }
            }
            for (int i = 1; i < samples.Count; i++) profile.Entities.AddFixedTangent(samples[i - 1], samples[i]);
            return Add(profile, alignmentId, layerId);
        }
    }

    public partial class ProfileEntityCollection : IEnumerable<ProfileEntity>
    {
        private readonly Profile profile;
        internal ProfileEntityCollection(Profile profile)
        {
            this.profile = profile;
            foreach (var e in profile.Items) e.Profile = profile;
        }

        private List<ProfileEntity> Ordered => profile.Items.OrderBy(e => e.StartStation).ToList();

        public int Count => profile.Items.Count;
        public ProfileEntity this[int index] => Ordered[index];
        public uint FirstEntity => Count == 0 ? 0 : Ordered[0].EntityId;
        public uint LastEntity => Count == 0 ? 0 : Ordered[Count - 1].EntityId;
        public ProfileEntity EntityAtId(uint entityId) => profile.Items.FirstOrDefault(e => e.EntityId == entityId) ?? throw new ArgumentException($"No profile entity {entityId}.");

        /// <summary>A tangent through two points (station, elevation).</summary>
        public ProfileTangent AddFixedTangent(Point2d point1, Point2d point2)
        {
            var t = new ProfileTangent { StartStation = point1.X, StartElevation = point1.Y, EndStation = point2.X, EndElevation = point2.Y, EntityId = profile.Items.Select(e => e.EntityId).DefaultIfEmpty(0u).Max() + 1 };
            profile.Items.Add(t);
            t.Profile = profile;
            return t;
        }

        public ProfileTangent AddFixedTangentWithPreviousEntity(uint previousEntityId, Point2d point1, Point2d point2)
        {
            // This only checks that the previous entity exists. The new tangent is not attached or
            // constrained to it, as it would be in Civil 3D.
            EntityAtId(previousEntityId);
            return AddFixedTangent(point1, point2);
        }

        public IEnumerator<ProfileEntity> GetEnumerator() => Ordered.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class ProfileEntity
    {
        [JsonIgnore] internal Profile Profile { get; set; }
        public uint EntityId { get; set; }
        public double StartStation { get; set; }
        public double EndStation { get; set; }
        public double StartElevation { get; set; }
        public double EndElevation { get; set; }
        [JsonIgnore] public abstract ProfileEntityType EntityType { get; }
        [JsonIgnore] public double Length => EndStation - StartStation;
        [JsonIgnore] public uint EntityAfter => Profile?.Entities.SkipWhile(e => e != this).Skip(1).FirstOrDefault()?.EntityId ?? 0;

        internal virtual double ElevationAt(double station)
            => Length == 0 ? StartElevation : StartElevation + (EndElevation - StartElevation) * (station - StartStation) / Length;
    }

    public partial class ProfileTangent : ProfileEntity
    {
        public override ProfileEntityType EntityType => ProfileEntityType.Tangent;
        /// <summary>Rise over run.</summary>
        [JsonIgnore] public double Grade => Length == 0 ? 0 : (EndElevation - StartElevation) / Length;
    }

    /// <summary>A vertical curve between a grade in and a grade out (rise over run).</summary>
    public abstract partial class ProfileCurve : ProfileEntity
    {
        public double GradeIn { get; set; }
        public double GradeOut { get; set; }

        /// <summary>Length per percent of grade change (K) and the curve's radius.</summary>
        [JsonIgnore] public double K => Math.Abs(GradeOut - GradeIn) < 1e-12 ? 0 : Length / Math.Abs((GradeOut - GradeIn) * 100);
        [JsonIgnore] public double Radius => Math.Abs(GradeOut - GradeIn) < 1e-12 ? 0 : Length / Math.Abs(GradeOut - GradeIn);

        internal override double ElevationAt(double station)
        {
            double x = station - StartStation;
            // Every curve type, circular and asymmetric included, follows this single symmetric
            // parabola, and AsymmetricLength1 is not used. In Civil 3D a circular curve follows a
            // circle and an asymmetric parabola joins two parabolas of different lengths.
            return StartElevation + GradeIn * x + (GradeOut - GradeIn) / (2 * Length) * x * x;
        }

        /// <summary>The elevation where the grade is zero, or at the higher/lower end when it never is.</summary>
        [JsonIgnore] public double HighLowPointElevation
        {
            get
            {
                double x = Math.Abs(GradeOut - GradeIn) < 1e-12 ? -1 : -GradeIn * Length / (GradeOut - GradeIn);
                return x >= 0 && x <= Length ? ElevationAt(StartStation + x) : (GradeIn > 0 ^ GradeOut > 0 ? Math.Max(StartElevation, EndElevation) : EndElevation);
            }
        }
    }

    public partial class ProfileCircular : ProfileCurve
    {
        public override ProfileEntityType EntityType => ProfileEntityType.Circular;
        /// <summary>The middle ordinate: how far the curve's middle is from the tangents' meeting point.</summary>
        [JsonIgnore] public double M => Math.Abs(GradeOut - GradeIn) * Length / 8;
    }

    public partial class ProfileParabolaSymmetric : ProfileCurve
    {
        public override ProfileEntityType EntityType => ProfileEntityType.ParabolaSymmetric;
    }

    public partial class ProfileParabolaAsymmetric : ProfileCurve
    {
        public override ProfileEntityType EntityType => ProfileEntityType.ParabolaAsymmetric;
        public double AsymmetricLength1 { get; set; }
    }

    public partial class ProfileCriteria
    {
        public string ProfileName { get; set; }
        public SurfaceBoundaryType BoundaryType { get; set; }
    }

    public partial class ProfileHatchArea
    {
        public string Name { get; set; }
        public string ShapeStyleName { get; set; }
        public List<ProfileCriteria> Criteria { get; set; } = new List<ProfileCriteria>();
    }

    /// <summary>A profile view: its lower-left corner is at (StationStart, ElevationMin); elevations are drawn
    /// VerticalExaggeration times larger than stations.</summary>
    public partial class ProfileView : Feature
    {
        public ObjectId AlignmentId { get; set; }
        public Point3d Location { get; set; }
        public double VerticalExaggeration { get; set; } = 1;
        public List<ProfileHatchArea> HatchAreas { get; set; } = new List<ProfileHatchArea>();

        private Alignment Alignment => (Alignment)AlignmentId.Open(OpenMode.ForRead);
        private IEnumerable<Profile> Profiles => Alignment.GetProfileIds().Cast<ObjectId>().Select(id => (Profile)id.Open(OpenMode.ForRead)).Where(p => p.Items.Count > 0);

        [JsonIgnore] public double StationStart => Alignment.StartingStation;
        [JsonIgnore] public double StationEnd => Alignment.EndingStation;
        [JsonIgnore] public double ElevationMin => Math.Floor(Profiles.SelectMany(p => p.Items).SelectMany(e => new[] { e.StartElevation, e.EndElevation }).DefaultIfEmpty(0).Min());
        [JsonIgnore] public double ElevationMax => Math.Ceiling(Profiles.SelectMany(p => p.Items).SelectMany(e => new[] { e.StartElevation, e.EndElevation }).DefaultIfEmpty(10).Max());

        public static ObjectId Create(ObjectId alignmentId, Point3d insertPosition)
        {
            var alignment = (Alignment)alignmentId.Open(OpenMode.ForRead);
            int n = CivilDocument.GetCivilDocument(alignmentId.Database).IdsOf<ProfileView>().Count + 1;
            var view = new ProfileView { Name = $"{alignment.Name} Profile View ({n})", AlignmentId = alignmentId, Location = insertPosition };
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(alignmentId.Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(view);
        }

        /// <summary>The drawing point of a station and elevation; false when it is outside the view.</summary>
        public bool FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            x = Location.X + (station - StationStart);
            y = Location.Y + (elevation - ElevationMin) * VerticalExaggeration;
            return station >= StationStart - 1e-9 && station <= StationEnd + 1e-9 && elevation >= ElevationMin - 1e-9 && elevation <= ElevationMax + 1e-9;
        }

        internal override IList<Point3d> Outline()
        {
            double w = StationEnd - StationStart, h = (ElevationMax - ElevationMin) * VerticalExaggeration;
            return new[] { Location, Location + new Vector3d(w, 0, 0), Location + new Vector3d(w, h, 0), Location + new Vector3d(0, h, 0) };
        }

        internal override bool IsClosedOutline => true;
    }

    public partial class SampleLineGroup : CivilObject
    {
        public ObjectId AlignmentId { get; set; }

        public static ObjectId Create(string groupName, ObjectId alignmentId)
            => alignmentId.Database.AddDBObject(new SampleLineGroup { Name = groupName, AlignmentId = alignmentId });

        public ObjectIdCollection GetSampleLineIds()
            => new ObjectIdCollection(CivilDocument.GetCivilDocument(Database).IdsOf<SampleLine>().Cast<ObjectId>().Where(id => ((SampleLine)id.Open(OpenMode.ForRead)).GroupId == ObjectId).ToArray());

        public override void Erase(bool erasing)
        {
            foreach (ObjectId id in GetSampleLineIds()) id.Open(OpenMode.ForWrite).Erase(erasing);
            base.Erase(erasing);
        }
    }

    public partial class SampleLineVertex
    {
        public Point3d Location { get; set; }
        public SampleLineVertexSideType Side { get; set; }
    }

    /// <summary>A sample line across its group's alignment: its station is where it crosses the alignment.</summary>
    public partial class SampleLine : Feature
    {
        public ObjectId GroupId { get; set; }
        public double Station { get; set; }
        public List<SampleLineVertex> Vertices { get; set; } = new List<SampleLineVertex>();
        public List<ObjectId> SectionIds { get; set; } = new List<ObjectId>();

        public ObjectIdCollection GetSectionIds() => new ObjectIdCollection(SectionIds.Where(id => id.IsValid && !id.IsErased).ToArray());

        internal override IList<Point3d> Outline() => Vertices.Select(v => v.Location).ToList();

        public static ObjectId Create(string sampleLineName, ObjectId groupId, Point2dCollection points)
        {
            var group = (SampleLineGroup)groupId.Open(OpenMode.ForRead);
            var alignment = (Alignment)group.AlignmentId.Open(OpenMode.ForRead);
            var line = new SampleLine { Name = sampleLineName, GroupId = groupId };
            foreach (Point2d p in points) line.Vertices.Add(new SampleLineVertex { Location = new Point3d(p.X, p.Y, 0) });
            var crossing = new Point3dCollection();
            line.IntersectWith(alignment, Intersect.OnBothOperands, crossing, IntPtr.Zero, IntPtr.Zero);
            if (crossing.Count == 0) throw new ArgumentException("The sample line does not cross the alignment.");
            double station = 0, offset = 0;
            alignment.StationOffset(crossing[0].X, crossing[0].Y, ref station, ref offset);
            line.Station = station;
            foreach (var v in line.Vertices)
            {
                double s = 0, o = 0;
                try { alignment.StationOffset(v.Location.X, v.Location.Y, ref s, ref o); } catch (PointNotOnEntityException) { o = 0; }
                v.Side = Math.Abs(o) < 1e-6 ? SampleLineVertexSideType.Center : o > 0 ? SampleLineVertexSideType.Right : SampleLineVertexSideType.Left;
            }
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(groupId.Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(line);
        }
    }

    /// <summary>A section: the ground of a source (surface, corridor) across a sample line.</summary>
    public partial class Section : Feature
    {
        public string SourceName { get; set; } = "";
    }

    /// <summary>A section view: offset runs right, elevation up (VerticalExaggeration times), from the
    /// lower-left corner at (OffsetMin, ElevationMin).</summary>
    public partial class SectionView : Feature
    {
        public ObjectId SampleLineId { get; set; }
        public Point3d Location { get; set; }
        public double OffsetMin { get; set; } = -10;
        public double OffsetMax { get; set; } = 10;
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; } = 10;
        public double VerticalExaggeration { get; set; } = 1;

        public bool FindXYAtOffsetAndElevation(double offset, double elevation, ref double x, ref double y)
        {
            x = Location.X + (offset - OffsetMin);
            y = Location.Y + (elevation - ElevationMin) * VerticalExaggeration;
            return offset >= OffsetMin - 1e-9 && offset <= OffsetMax + 1e-9;
        }

        public bool FindOffsetAndElevationAtXY(double x, double y, ref double offset, ref double elevation)
        {
            offset = OffsetMin + (x - Location.X);
            elevation = ElevationMin + (y - Location.Y) / VerticalExaggeration;
            return offset >= OffsetMin - 1e-9 && offset <= OffsetMax + 1e-9;
        }

        internal override IList<Point3d> Outline()
        {
            double w = OffsetMax - OffsetMin, h = (ElevationMax - ElevationMin) * VerticalExaggeration;
            return new[] { Location, Location + new Vector3d(w, 0, 0), Location + new Vector3d(w, h, 0), Location + new Vector3d(0, h, 0) };
        }

        internal override bool IsClosedOutline => true;
    }
}
