// Stand-in for the Civil 3D document, its settings, styles, COGO points and point groups
// (Autodesk.Civil.ApplicationServices, Autodesk.Civil.Settings, Autodesk.Civil.DatabaseServices): not the
// real API. The civil objects live in the AutoCAD database like any other object; the document finds
// them there by type. Settings and styles are kept in a settings object of the drawing.
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Newtonsoft.Json;
using AcadEntity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>A new drawing carries the civil settings and one style of each kind ("Standard").</summary>
        partial void BuildCivil()
        {
            var settings = new CivilDrawingSettings();
            AddNamed(CivilDrawingSettings.Key, settings);
            settings.AddDefaultStyles();
            AddDBObject(new PointGroup { Name = "_All Points", IncludesAllPoints = true });
        }
    }
}

namespace Autodesk.Civil
{
    public enum SurfaceType { Tin = 0, Grid = 1, TinVolume = 2, GridVolume = 3 }
    public enum SurfaceBoundaryType { Outer = 0, Hide = 1, Show = 2, DataClip = 3 }
    public enum SurfaceBreaklineType { Standard = 0, Proximity = 1, WallBreakline = 2, NonDestructive = 3, ExcludeBreakline = 4, GridLine = 5, TriangulationOnly = 6 }
    public enum SurfaceExtractionSettingsType { Plan = 0, Model = 1 }

    public partial class CivilException : System.Exception
    {
        public CivilException(string message) : base(message) { }
    }

    /// <summary>Thrown when a station and offset are asked for a point the alignment does not reach.</summary>
    public partial class PointNotOnEntityException : System.ArgumentException
    {
        public PointNotOnEntityException(string message) : base(message) { }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static partial class CivilApplication
    {
        public static CivilDocument ActiveDocument => CivilDocument.GetCivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    /// <summary>The civil view of a drawing: its civil objects by kind, its settings and styles.</summary>
    public partial class CivilDocument : IDisposable
    {
        private CivilDocument(Database database) { Database = database; }

        public Database Database { get; }

        public static CivilDocument GetCivilDocument(Database database) => new CivilDocument(database);

        internal CivilDrawingSettings Data => CivilDrawingSettings.Of(Database);

        internal ObjectIdCollection IdsOf<T>() where T : AutoCAD.DatabaseServices.DBObject
            => new ObjectIdCollection(Database.Objects.Values.Where(o => o is T && !o.IsErased).Select(o => o.ObjectId).ToArray());

        public ObjectIdCollection GetAlignmentIds() => IdsOf<Alignment>();
        public ObjectIdCollection GetSurfaceIds() => IdsOf<Surface>();
        public ObjectId[] GetPipeNetworkIds() => IdsOf<Network>().ToArray();
        public ObjectIdCollection GetCorridorIds() => IdsOf<Corridor>();
        public CorridorCollection CorridorCollection => new CorridorCollection(this);
        public CogoPointCollection CogoPoints => new CogoPointCollection(this);
        public PointGroupCollection PointGroups => new PointGroupCollection(this);
        public SettingsRoot Settings => new SettingsRoot(Data);
        public StylesRoot Styles => new StylesRoot(Data);

        public void Dispose() { }
    }

    /// <summary>The styles of each kind in the drawing, by name.</summary>
    public partial class StylesRoot
    {
        private readonly CivilDrawingSettings data;
        internal StylesRoot(CivilDrawingSettings data) { this.data = data; }

        private StyleCollection Of(string kind) => new StyleCollection(data, kind);
        public StyleCollection MarkerStyles => Of(nameof(MarkerStyle));
        public StyleCollection ShapeStyles => Of(nameof(ShapeStyle));
        public StyleCollection LinkStyles => Of(nameof(LinkStyle));
        public StyleCollection FeatureLineStyles => Of(nameof(FeatureLineStyle));
        public StyleCollection SurfaceStyles => Of("SurfaceStyle");
        public StyleCollection SampleLineStyles => Of("SampleLineStyle");
        public StyleCollection AlignmentStyles => Of("AlignmentStyle");
        public StyleCollection ProfileStyles => Of("ProfileStyle");
        public StyleCollection PartsListSet => Of(nameof(PartsList));
    }

    public partial class StyleCollection : IEnumerable<ObjectId>
    {
        private readonly CivilDrawingSettings data;
        private readonly string kind;
        internal StyleCollection(CivilDrawingSettings data, string kind) { this.data = data; this.kind = kind; }

        private List<ObjectId> Ids => data.Styles.TryGetValue(kind, out var ids) ? ids : new List<ObjectId>();

        public int Count => Ids.Count;
        public ObjectId this[int index] => Ids[index];
        public ObjectId this[string name] => Ids.FirstOrDefault(id => string.Equals(((StyleBase)id.Open(OpenMode.ForRead)).Name, name, StringComparison.OrdinalIgnoreCase)) is var id && !id.IsNull
            ? id : throw new ArgumentException($"No {kind} named {name}.");
        public bool Contains(string name) => Ids.Any(id => string.Equals(((StyleBase)id.Open(OpenMode.ForRead)).Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Add takes any name, even one a style of this kind already has, and appends a new style
        /// under it; Civil 3D instead refuses a duplicate style name with an ArgumentException.
        /// </summary>
        public ObjectId Add(string name)
        {
            var style = StyleBase.New(kind);
            style.Name = name;
            var id = data.Database.AddDBObject(style);
            if (!data.Styles.ContainsKey(kind)) data.Styles[kind] = new List<ObjectId>();
            data.Styles[kind].Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class CogoPointCollection : IEnumerable<ObjectId>
    {
        private readonly CivilDocument doc;
        internal CogoPointCollection(CivilDocument doc) { this.doc = doc; }

        private IEnumerable<CogoPoint> Points => doc.IdsOf<CogoPoint>().Select(id => (CogoPoint)id.Open(OpenMode.ForRead));

        public int Count => doc.IdsOf<CogoPoint>().Count;

        public ObjectId Add(Point3d location, bool useNextPointNumber) => Add(location, "", useNextPointNumber);

        /// <summary>A new point in model space, with the next free point number.</summary>
        public ObjectId Add(Point3d location, string description, bool useNextPointNumber)
        {
            // Both Add overloads ignore useNextPointNumber: the new point always takes one more
            // than the highest point number in the drawing (1 when there are none, 8 when the
            // highest is 7), whereas Civil 3D honours the flag and takes the number from the
            // drawing's point numbering settings.
            var point = new CogoPoint { Location = location, RawDescription = description, PointNumber = Points.Select(p => p.PointNumber).DefaultIfEmpty(0u).Max() + 1 };
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(doc.Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(point);
        }

        public ObjectId GetPointByPointNumber(uint pointNumber)
            => Points.FirstOrDefault(p => p.PointNumber == pointNumber)?.ObjectId ?? throw new ArgumentException($"No point number {pointNumber}.");

        public bool Contains(uint pointNumber) => Points.Any(p => p.PointNumber == pointNumber);

        public IEnumerator<ObjectId> GetEnumerator() => doc.IdsOf<CogoPoint>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PointGroupCollection : IEnumerable<ObjectId>
    {
        private readonly CivilDocument doc;
        internal PointGroupCollection(CivilDocument doc) { this.doc = doc; }

        private ObjectIdCollection Ids => doc.IdsOf<PointGroup>();

        public int Count => Ids.Count;
        public ObjectId this[int index] => Ids[index];
        public ObjectId this[string name] => Ids.Cast<ObjectId>().FirstOrDefault(id => string.Equals(((PointGroup)id.Open(OpenMode.ForRead)).Name, name, StringComparison.OrdinalIgnoreCase)) is var id && !id.IsNull
            ? id : throw new ArgumentException($"No point group named {name}.");
        public bool Contains(string name) => Ids.Cast<ObjectId>().Any(id => string.Equals(((PointGroup)id.Open(OpenMode.ForRead)).Name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId Add(string name)
        {
            if (Contains(name)) throw new ArgumentException($"A point group named {name} exists.");
            return doc.Database.AddDBObject(new PointGroup { Name = name });
        }

        public IEnumerator<ObjectId> GetEnumerator() => Ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Civil.Settings
{
    public partial class SettingsRoot
    {
        private readonly CivilDrawingSettings data;
        internal SettingsRoot(CivilDrawingSettings data) { this.data = data; }

        public SettingsDrawing DrawingSettings => new SettingsDrawing(data);
        public T GetSettings<T>() where T : SettingsBase, new() => new T { Data = data };
    }

    public partial class SettingsDrawing
    {
        private readonly CivilDrawingSettings data;
        internal SettingsDrawing(CivilDrawingSettings data) { this.data = data; }
        public SettingsUnitZone UnitZoneSettings => new SettingsUnitZone(data);
    }

    public partial class SettingsUnitZone
    {
        private readonly CivilDrawingSettings data;
        internal SettingsUnitZone(CivilDrawingSettings data) { this.data = data; }

        /// <summary>The drawing scale (1:DrawingScale), kept in the drawing.</summary>
        public double DrawingScale { get => data.DrawingScale; set => data.DrawingScale = value; }
    }

    public abstract partial class SettingsBase
    {
        internal CivilDrawingSettings Data { get; set; }
        internal ObjectId StyleId(string kind) => Data.Styles.TryGetValue(kind, out var ids) && ids.Count > 0 ? ids[0] : ObjectId.Null;
    }

    /// <summary>A setting that names a style (its Value).</summary>
    public partial class PropertyString
    {
        internal PropertyString(string value) { Value = value; }
        public string Value { get; set; }
    }

    public partial class PropertyObjectId
    {
        internal PropertyObjectId(ObjectId value) { Value = value; }
        public ObjectId Value { get; set; }
    }

    /// <summary>The default styles of new objects of a kind: the first style of each kind.</summary>
    public partial class SettingsStyles
    {
        private readonly SettingsBase owner;
        internal SettingsStyles(SettingsBase owner) { this.owner = owner; }

        private PropertyString Name(string kind) => new PropertyString(owner.StyleId(kind).IsNull ? "" : ((StyleBase)owner.StyleId(kind).Open(OpenMode.ForRead)).Name);
        public PropertyString AlignmentStyle => Name("AlignmentStyle");
        public PropertyString AlignmentLabelSet => Name("AlignmentLabelSet");
        public PropertyString ProfileStyle => Name("ProfileStyle");
        public PropertyString ProfileLabelSet => Name("ProfileLabelSet");
        public PropertyObjectId ProfileStyleId => new PropertyObjectId(owner.StyleId("ProfileStyle"));
        public PropertyObjectId ProfileLabelSetId => new PropertyObjectId(owner.StyleId("ProfileLabelSet"));
        public PropertyString Surface => Name("SurfaceStyle");
    }

    public partial class SettingsAlignment : SettingsBase
    {
        public SettingsStyles StyleSettings => new SettingsStyles(this);
    }

    public partial class SettingsProfile : SettingsBase
    {
        public SettingsStyles StyleSettings => new SettingsStyles(this);
    }

    public partial class SettingsProfileView : SettingsBase
    {
        public SettingsStyles StyleSettings => new SettingsStyles(this);
    }

    public partial class SettingsSurface : SettingsBase
    {
        public SettingsStyles StyleSettings => new SettingsStyles(this);
        public SettingsStyles Styles => StyleSettings;
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>The civil settings of a drawing (its drawing scale and its styles), kept in the drawing.</summary>
    public partial class CivilDrawingSettings : AutoCAD.DatabaseServices.DBObject
    {
        internal const string Key = "AeccDbSettings";

        public double DrawingScale { get; set; } = 1000;
        public Dictionary<string, List<ObjectId>> Styles { get; set; } = new Dictionary<string, List<ObjectId>>();

        internal static CivilDrawingSettings Of(Database db)
            => (CivilDrawingSettings)((DBDictionary)db.NamedObjectsDictionaryId.Open(OpenMode.ForRead)).GetAt(Key).Open(OpenMode.ForRead);

        internal void AddDefaultStyles()
        {
            var root = new ApplicationServices.StylesRoot(this);
            foreach (var kind in new[] { nameof(MarkerStyle), nameof(ShapeStyle), nameof(LinkStyle), nameof(FeatureLineStyle), "SurfaceStyle", "SampleLineStyle",
                "AlignmentStyle", "AlignmentLabelSet", "ProfileStyle", "ProfileLabelSet", nameof(PartsList) })
                new ApplicationServices.StyleCollection(this, kind).Add("Standard");
        }
    }

    /// <summary>The civil objects that are not entities: a name and a description. (Named apart from
    /// AutoCAD's DBObject so that files importing both namespaces still name it unambiguously.)</summary>
    public abstract partial class CivilObject : AutoCAD.DatabaseServices.DBObject
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>The civil objects' base: an entity of the drawing with a name, a description and a style
    /// (named Feature here, so that files importing both namespaces still mean AutoCAD's Entity).</summary>
    public abstract partial class Feature : AutoCAD.DatabaseServices.Curve
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ObjectId StyleId { get; set; }
        [JsonIgnore] public string StyleName
        {
            get => StyleId.IsValid ? ((StyleBase)StyleId.Open(OpenMode.ForRead)).Name : "";
            set => StyleId = CivilDrawingSettings.Of(Database).Styles.SelectMany(s => s.Value).FirstOrDefault(id => ((StyleBase)id.Open(OpenMode.ForRead)).Name == value);
        }
        [JsonIgnore] public string DisplayName => Name;

        /// <summary>The same object as its COM side sees it.</summary>
        [JsonIgnore] public object AcadObject => this;

        internal CivilDocument Civil => CivilDocument.GetCivilDocument(Database);
    }

    public partial class CogoPoint : Feature
    {
        public Point3d Location { get; set; }
        public uint PointNumber { get; set; }
        public string PointName { get; set; } = "";
        public string RawDescription { get; set; } = "";
        public double LabelRotation { get; set; }
        public double MarkerRotation { get; set; }
        [JsonIgnore] public double Easting { get => Location.X; set => Location = new Point3d(value, Location.Y, Location.Z); }
        [JsonIgnore] public double Northing { get => Location.Y; set => Location = new Point3d(Location.X, value, Location.Z); }
        [JsonIgnore] public double Elevation { get => Location.Z; set => Location = new Point3d(Location.X, Location.Y, value); }

        internal override IList<Point3d> Outline() => new[] { Location };
        public override void TransformBy(Matrix3d m) => Location = Location.TransformBy(m);
    }

    /// <summary>A point group: all points, or the point numbers it was given.</summary>
    public partial class PointGroup : CivilObject
    {
        public bool IncludesAllPoints { get; set; }
        public List<uint> PointNumbers { get; set; } = new List<uint>();

        public uint[] GetPointNumbers()
        {
            var all = CivilDocument.GetCivilDocument(Database).CogoPoints.Select(id => ((CogoPoint)id.Open(OpenMode.ForRead)).PointNumber).ToList();
            return (IncludesAllPoints ? all : all.Where(PointNumbers.Contains)).OrderBy(n => n).ToArray();
        }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public enum ShapeDisplayStyleType { Area = 0, Border = 1 }

    /// <summary>One component's display: visible, colour, layer.</summary>
    public partial class DisplayStyle
    {
        public bool Visible { get; set; } = true;
        public AutoCAD.Colors.Color Color { get; set; } = AutoCAD.Colors.Color.FromColorIndex(AutoCAD.Colors.ColorMethod.ByLayer, 256);
        public string Layer { get; set; } = "0";
    }

    public abstract partial class StyleBase : AutoCAD.DatabaseServices.DBObject
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        /// <summary>The display of each view (plan, model, profile, section) and component.</summary>
        public Dictionary<string, DisplayStyle> Displays { get; set; } = new Dictionary<string, DisplayStyle>();

        protected DisplayStyle Display(string key) => Displays.TryGetValue(key, out var d) ? d : Displays[key] = new DisplayStyle();

        internal static StyleBase New(string kind)
        {
            switch (kind)
            {
                case nameof(MarkerStyle): return new MarkerStyle();
                case nameof(ShapeStyle): return new ShapeStyle();
                case nameof(LinkStyle): return new LinkStyle();
                case nameof(FeatureLineStyle): return new FeatureLineStyle();
                case nameof(PartsList): return new PartsList();
                default: return new Style();
            }
        }
    }

    /// <summary>A style of a kind that holds nothing more than its name and displays.</summary>
    public partial class Style : StyleBase { }

    public partial class MarkerStyle : StyleBase
    {
        public DisplayStyle GetMarkerDisplayStylePlan() => Display("Plan");
        public DisplayStyle GetMarkerDisplayStyleModel() => Display("Model");
        public DisplayStyle GetMarkerDisplayStyleProfile() => Display("Profile");
        public DisplayStyle GetMarkerDisplayStyleSection() => Display("Section");
    }

    public partial class ShapeStyle : StyleBase
    {
        public DisplayStyle GetDisplayStylePlan(ShapeDisplayStyleType type) => Display("Plan" + type);
        public DisplayStyle GetDisplayStyleModel(ShapeDisplayStyleType type) => Display("Model" + type);
        public DisplayStyle GetDisplayStyleProfile(ShapeDisplayStyleType type) => Display("Profile" + type);
        public DisplayStyle GetDisplayStyleSection(ShapeDisplayStyleType type) => Display("Section" + type);
    }

    public partial class LinkStyle : StyleBase
    {
        public DisplayStyle GetDisplayStylePlan() => Display("Plan");
        public DisplayStyle GetDisplayStyleModel() => Display("Model");
        public DisplayStyle GetDisplayStyleSection() => Display("Section");
    }

    public partial class FeatureLineStyle : StyleBase { }
}
