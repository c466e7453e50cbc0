// Stand-in for Civil 3D corridors and pipe networks (Autodesk.Civil.DatabaseServices): not the real
// API. A corridor holds baselines along alignments; a baseline's regions hold an applied assembly at
// each of their stations, whose subassemblies hold calculated points (station, offset, elevation to the
// baseline) and links with their codes. Baseline points are placed in the drawing through the
// alignment's station/offset math. A pipe network holds pipes and structures of its parts list.
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Newtonsoft.Json;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CorridorCollection : IEnumerable<ObjectId>
    {
        private readonly CivilDocument doc;
        internal CorridorCollection(CivilDocument doc) { this.doc = doc; }

        public int Count => doc.GetCorridorIds().Count;
        public ObjectId this[string name] => doc.GetCorridorIds().Cast<ObjectId>().FirstOrDefault(id => ((Corridor)id.Open(OpenMode.ForRead)).Name == name);

        public ObjectId Add(string corridorName)
        {
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(doc.Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(new Corridor { Name = corridorName });
        }

        public IEnumerator<ObjectId> GetEnumerator() => doc.GetCorridorIds().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public enum DomainType { Pipe = 1, Structure = 2 }

    public partial class Corridor : Feature
    {
        public List<Baseline> Baselines { get; set; } = new List<Baseline>();

        /// <summary>Puts the calculated points back onto their baselines (the data is kept as it is).</summary>
        public void Rebuild()
        {
            foreach (var b in Baselines) b.Corridor = this;
        }

        internal override void Loaded() => Rebuild();
        internal override IList<Point3d> Outline()
        {
            Rebuild();
            return Baselines.SelectMany(b => b.BaselineRegions.SelectMany(r => r.AppliedAssemblies).SelectMany(a => a.Points).Select(p => b.StationOffsetElevationToXYZ(p.StationOffsetElevationToBaseline))).ToList();
        }
    }

    public abstract partial class BaseBaseline
    {
        public ObjectId AlignmentId { get; set; }
        [JsonIgnore] internal Corridor Corridor { get; set; }

        private Alignment Alignment => (Alignment)AlignmentId.Open(OpenMode.ForRead);
        [JsonIgnore] public double StartStation => Alignment.StartingStation;
        [JsonIgnore] public double EndStation => Alignment.EndingStation;

        /// <summary>(station, offset, elevation) to the drawing: offset to the right of the alignment.</summary>
        public Point3d StationOffsetElevationToXYZ(Point3d stationOffsetElevation)
        {
            double x = 0, y = 0;
            Alignment.PointLocation(stationOffsetElevation.X, stationOffsetElevation.Y, ref x, ref y);
            return new Point3d(x, y, stationOffsetElevation.Z);
        }
    }

    public partial class Baseline : BaseBaseline
    {
        public List<BaselineRegion> Regions { get; set; } = new List<BaselineRegion>();

        [JsonIgnore] public BaselineRegionCollection BaselineRegions => new BaselineRegionCollection(this);

        public double[] SortedStations() => Regions.SelectMany(r => r.SortedStations()).Distinct().OrderBy(s => s).ToArray();

        /// <summary>The assembly applied at a station of the baseline's regions.</summary>
        public AppliedAssembly GetAppliedAssemblyAtStation(double station)
            => Regions.SelectMany(r => r.AppliedAssemblies).FirstOrDefault(a => Math.Abs(a.Station - station) < 1e-6)
               ?? throw new ArgumentException($"No assembly is applied at station {station}.");
    }

    public partial class BaselineRegionCollection : IEnumerable<BaselineRegion>
    {
        private readonly Baseline baseline;
        internal BaselineRegionCollection(Baseline baseline)
        {
            this.baseline = baseline;
            foreach (var r in baseline.Regions) r.Baseline = baseline;
        }
        public int Count => baseline.Regions.Count;
        public BaselineRegion this[int index] => baseline.Regions[index];
        public IEnumerator<BaselineRegion> GetEnumerator() => baseline.Regions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class BaselineRegion
    {
        [JsonIgnore] internal Baseline Baseline { get; set; }
        public double StartStation { get; set; }
        public double EndStation { get; set; }
        public List<AppliedAssembly> AppliedAssemblies { get; set; } = new List<AppliedAssembly>();
        public List<string> StationDescriptions { get; set; } = new List<string>();

        public double[] SortedStations() => AppliedAssemblies.Select(a => a.Station).OrderBy(s => s).ToArray();

        /// <summary>Adds a station: the assembly there is the nearest one before it, moved to the station.</summary>
        public void AddStation(double station, string description)
        {
            if (station < StartStation || station > EndStation) throw new ArgumentException("The station is outside the region.");
            if (AppliedAssemblies.Any(a => Math.Abs(a.Station - station) < 1e-6)) return;
            var near = AppliedAssemblies.Where(a => a.Station <= station).OrderBy(a => a.Station).LastOrDefault() ?? AppliedAssemblies.OrderBy(a => a.Station).FirstOrDefault();
            if (near != null) AppliedAssemblies.Add(near.At(station));
            StationDescriptions.Add($"{station}:{description}");
        }

        /// <summary>Splits the region at a station; the part after it becomes a new region of the baseline.</summary>
        public void Split(double station)
        {
            if (station <= StartStation || station >= EndStation) throw new ArgumentException("The station is not inside the region.");
            AddStation(station, "");
            var after = new BaselineRegion { Baseline = Baseline, StartStation = station, EndStation = EndStation, AppliedAssemblies = AppliedAssemblies.Where(a => a.Station >= station).ToList() };
            after.AppliedAssemblies.Where(a => Math.Abs(a.Station - station) < 1e-6).ToList().ForEach(a => AppliedAssemblies.Add(a.At(station)));
            AppliedAssemblies = AppliedAssemblies.Where(a => a.Station <= station && !after.AppliedAssemblies.Contains(a)).ToList();
            EndStation = station;
            Baseline.Regions.Insert(Baseline.Regions.IndexOf(this) + 1, after);
        }
    }

    public partial class AppliedAssembly
    {
        public double Station { get; set; }
        public List<AppliedSubassembly> Subassemblies { get; set; } = new List<AppliedSubassembly>();

        public AppliedSubassemblyCollection GetAppliedSubassemblies() => new AppliedSubassemblyCollection(Subassemblies);
        [JsonIgnore] public List<CalculatedLink> Links => Subassemblies.SelectMany(s => s.Links).ToList();
        [JsonIgnore] public List<CalculatedPoint> Points => Subassemblies.SelectMany(s => s.Points).ToList();

        /// <summary>A copy applied at another station (the points keep their offsets and elevations).</summary>
        internal AppliedAssembly At(double station)
        {
            var copy = JsonConvert.DeserializeObject<AppliedAssembly>(JsonConvert.SerializeObject(this, Database.JsonSettings), Database.JsonSettings);
            copy.Station = station;
            foreach (var p in copy.Subassemblies.SelectMany(s => s.Links.SelectMany(l => l.CalculatedPoints).Concat(s.Points)))
                p.StationOffsetElevationToBaseline = new Point3d(station, p.StationOffsetElevationToBaseline.Y, p.StationOffsetElevationToBaseline.Z);
            return copy;
        }
    }

    public partial class AppliedSubassemblyCollection : List<AppliedSubassembly>
    {
        internal AppliedSubassemblyCollection(IEnumerable<AppliedSubassembly> items) : base(items) { }
    }

    public partial interface IAppliedSubassemblyParam
    {
        string KeyName { get; }
        object ValueAsObject { get; }
    }

    public partial class AppliedSubassemblyParam : IAppliedSubassemblyParam
    {
        public string KeyName { get; set; }
        public object ValueAsObject { get; set; }
    }

    public partial class AppliedSubassembly
    {
        public ObjectId SubassemblyId { get; set; }
        public List<CalculatedLink> Links { get; set; } = new List<CalculatedLink>();
        public List<CalculatedPoint> Points { get; set; } = new List<CalculatedPoint>();
        public List<AppliedSubassemblyParam> ParameterValues { get; set; } = new List<AppliedSubassemblyParam>();
        [JsonIgnore] public IList<IAppliedSubassemblyParam> Parameters => ParameterValues.Cast<IAppliedSubassemblyParam>().ToList();
    }

    public abstract partial class CalculatedSubentity
    {
        public List<string> CorridorCodes { get; set; } = new List<string>();
    }

    public partial class CalculatedPoint : CalculatedSubentity
    {
        /// <summary>X is the station, Y the offset, Z the elevation, all to the baseline.</summary>
        public Point3d StationOffsetElevationToBaseline { get; set; }
    }

    public partial class CalculatedLink : CalculatedSubentity
    {
        public List<CalculatedPoint> CalculatedPoints { get; set; } = new List<CalculatedPoint>();
    }

    /// <summary>A point of a subassembly's definition, with its codes.</summary>
    public partial class Point
    {
        public string[] Codes { get; set; } = new string[0];
    }

    public partial class Subassembly : CivilObject
    {
        public List<Point> Points { get; set; } = new List<Point>();
    }

    /// <summary>A corridor's section across a sample line.</summary>
    public partial class CorridorSection : Section
    {
        public ObjectId CorridorId { get; set; }
        public ObjectId GetCorridor() => CorridorId;
    }

    public partial class PartDataField
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ContextString { get; set; }
        public object Value { get; set; }
    }

    public partial class PartDataRecord : IEnumerable<PartDataField>
    {
        public List<PartDataField> Fields { get; set; } = new List<PartDataField>();
        public PartDataField[] GetAllDataFields() => Fields.ToArray();
        public IEnumerator<PartDataField> GetEnumerator() => Fields.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Part : Feature
    {
        public ObjectId NetworkId { get; set; }
        public ObjectId PartFamilyId { get; set; }
        public ObjectId PartSizeId { get; set; }
        [JsonIgnore] public string NetworkName => NetworkId.IsValid ? ((Network)NetworkId.Open(OpenMode.ForRead)).Name : "";
    }

    /// <summary>A straight pipe; its covers are the ground (the network's reference surface) above its ends' tops.</summary>
    public partial class Pipe : Part
    {
        public new Point3d StartPoint { get; set; }
        public new Point3d EndPoint { get; set; }
        public double InnerDiameterOrWidth { get; set; }
        public double WallThickness { get; set; }
        public ObjectId RefSurfaceId { get; set; }
        [JsonIgnore] public double OuterDiameterOrWidth => InnerDiameterOrWidth + 2 * WallThickness;

        private double Cover(Point3d p) => ((Surface)RefSurfaceId.Open(OpenMode.ForRead)).FindElevationAtXY(p.X, p.Y) - (p.Z + OuterDiameterOrWidth / 2);
        [JsonIgnore] public double CoverOfStartPoint => Cover(StartPoint);
        [JsonIgnore] public double CoverOfEndpoint => Cover(EndPoint);

        internal override IList<Point3d> Outline() => new[] { StartPoint, EndPoint };
    }

    public partial class Structure : Part
    {
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        internal override IList<Point3d> Outline() => new[] { Position };
    }

    public partial class Network : CivilObject
    {
        public ObjectId PartsListId { get; set; }
        public ObjectId StyleId { get; set; }
        public ObjectId ReferenceSurfaceId { get; set; }

        /// <summary>A new network; a name already used gets a number added, and the name given back.</summary>
        public static ObjectId Create(CivilDocument document, ref string networkName)
        {
            var taken = new HashSet<string>(document.GetPipeNetworkIds().Cast<ObjectId>().Select(id => ((Network)id.Open(OpenMode.ForRead)).Name));
            string name = networkName;
            for (int i = 1; taken.Contains(name); i++) name = $"{networkName} ({i})";
            networkName = name;
            return document.Database.AddDBObject(new Network { Name = name });
        }

        private IEnumerable<Part> Parts => CivilDocument.GetCivilDocument(Database).IdsOf<Part>().Cast<ObjectId>().Select(id => (Part)id.Open(OpenMode.ForRead)).Where(p => p.NetworkId == ObjectId);

        public ObjectIdCollection GetPipeIds() => new ObjectIdCollection(Parts.OfType<Pipe>().Select(p => p.ObjectId).ToArray());

        private ObjectId Append(Part part, ObjectId partFamilyId, ObjectId partSizeId)
        {
            part.NetworkId = ObjectId; part.PartFamilyId = partFamilyId; part.PartSizeId = partSizeId; part.StyleId = StyleId;
            part.Name = $"{(part is Pipe ? "Pipe" : "Structure")} - ({Parts.Count(p => p.GetType() == part.GetType()) + 1})";
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(Database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(part);
        }

        /// <summary>A straight pipe of the given family and size; its diameter and wall come from the size's data.</summary>
        public void AddLinePipe(ObjectId partFamilyId, ObjectId partSizeId, LineSegment3d line, ref ObjectId pipeId, bool applyRules)
        {
            // The applyRules argument is ignored here, so no parts-list design rules are applied
            // to the new pipe, while Civil 3D applies those rules when it is true.
            var size = (PartSize)partSizeId.Open(OpenMode.ForRead);
            double Field(string ctx) => Convert.ToDouble(size.SizeDataRecord.Fields.FirstOrDefault(f => f.ContextString == ctx)?.Value ?? 0.0);
            pipeId = Append(new Pipe { StartPoint = line.StartPoint, EndPoint = line.EndPoint, InnerDiameterOrWidth = Field("PipeInnerDiameter"), WallThickness = Field("WallThickness"), RefSurfaceId = ReferenceSurfaceId }, partFamilyId, partSizeId);
        }

        /// <summary>
        /// The applyRules argument is ignored here as well, so the structure is placed exactly at
        /// the given location and rotation with no rules applied.
        /// </summary>
        public void AddStructure(ObjectId partFamilyId, ObjectId partSizeId, Point3d location, double rotation, ref ObjectId structureId, bool applyRules)
        {
            structureId = Append(new Structure { Position = location, Rotation = rotation }, partFamilyId, partSizeId);
        }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public partial class PartSize : AutoCAD.DatabaseServices.DBObject
    {
        public string Name { get; set; } = "";
        public PartDataRecord SizeDataRecord { get; set; } = new PartDataRecord();
    }

    public partial class PartFamily : AutoCAD.DatabaseServices.DBObject
    {
        public string Name { get; set; } = "";
        public DomainType Domain { get; set; }
        public List<ObjectId> PartSizeIds { get; set; } = new List<ObjectId>();
        public ObjectId this[int index] => PartSizeIds[index];
    }

    public partial class PartsList : StyleBase
    {
        public List<ObjectId> PartFamilyIds { get; set; } = new List<ObjectId>();

        public ObjectIdCollection GetPartFamilyIdsByDomain(DomainType domain)
            => new ObjectIdCollection(PartFamilyIds.Where(id => ((PartFamily)id.Open(OpenMode.ForRead)).Domain == domain).ToArray());
    }
}
