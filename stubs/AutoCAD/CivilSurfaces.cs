// Stand-in for Civil 3D surfaces (Autodesk.Civil.DatabaseServices, Autodesk.AECC.Interop.Land): not the
// real API. A TIN surface keeps its source points (from point files, breakline files and the points of
// its breaklines) and its boundaries; Rebuild triangulates the points (Delaunay, by Bowyer-Watson;
// breaklines add their points but do not force edges) and drops the triangles the boundaries exclude.
// Elevations are read off the triangle's plane. Volume surfaces take the comparison surface minus the
// base surface; their volumes are integrated over the triangles, cut and fill apart.
using System.Collections;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Newtonsoft.Json;

namespace Autodesk.Civil.DatabaseServices
{
    public abstract partial class Surface : Feature
    {
        public List<SurfaceOperationAddBoundary> BoundaryOperations { get; set; } = new List<SurfaceOperationAddBoundary>();
        [JsonIgnore] internal IEnumerable<SurfaceBoundary> Boundaries => BoundaryOperations.SelectMany(o => o.Boundaries);

        [JsonIgnore] public SurfaceDefinitionBoundaries BoundariesDefinition => new SurfaceDefinitionBoundaries(this);

        /// <summary>The surface's elevation at a point; throws when the point is off the surface.</summary>
        public abstract double FindElevationAtXY(double x, double y);

        public virtual void Rebuild() { }

        /// <summary>A copy of the surface, not in any drawing.</summary>
        public object Clone()
        {
            var copy = (Surface)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, typeof(AutoCAD.DatabaseServices.DBObject), Database.JsonSettings), typeof(AutoCAD.DatabaseServices.DBObject), Database.JsonSettings);
            copy.Rebuild();
            return copy;
        }

        /// <summary>Whether a point lies inside the area the boundaries leave (outer, hide, show).</summary>
        internal bool InsideBoundaries(Point2d p)
        {
            var outer = Boundaries.Where(b => b.BoundaryType == SurfaceBoundaryType.Outer || b.BoundaryType == SurfaceBoundaryType.DataClip).ToList();
            if (outer.Count > 0 && !outer.Any(b => b.Contains(p))) return false;
            if (Boundaries.Any(b => b.BoundaryType == SurfaceBoundaryType.Hide && b.Contains(p)))
                return Boundaries.Any(b => b.BoundaryType == SurfaceBoundaryType.Show && b.Contains(p));
            return true;
        }
    }

    public partial class SurfaceBoundary
    {
        public SurfaceBoundaryType BoundaryType { get; set; }
        public Point3dCollection Vertices { get; set; } = new Point3dCollection();

        /// <summary>Point in polygon (even-odd rule), in plan.</summary>
        internal bool Contains(Point2d p)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                var a = Vertices[i]; var b = Vertices[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>One addition of boundaries (of one type).</summary>
    public partial class SurfaceOperationAddBoundary : IEnumerable<SurfaceBoundary>
    {
        public SurfaceBoundaryType BoundaryType { get; set; }
        public List<SurfaceBoundary> Boundaries { get; set; } = new List<SurfaceBoundary>();
        public int Count => Boundaries.Count;
        public SurfaceBoundary this[int index] => Boundaries[index];
        public IEnumerator<SurfaceBoundary> GetEnumerator() => Boundaries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class SurfaceDefinitionBoundaries : IEnumerable<SurfaceOperationAddBoundary>
    {
        private readonly Surface surface;
        internal SurfaceDefinitionBoundaries(Surface surface) { this.surface = surface; }

        public int Count => surface.BoundaryOperations.Count;
        public SurfaceOperationAddBoundary this[int index] => surface.BoundaryOperations[index];
        public void RemoveAt(int index) => surface.BoundaryOperations.RemoveAt(index);

        /// <summary>Adds each entity's outline (its points; curves followed as chords) as a boundary.</summary>
        public SurfaceOperationAddBoundary AddBoundaries(ObjectIdCollection boundaryEntities, double midOrdinateDistance, SurfaceBoundaryType type, bool useNonDestructiveBreakline)
        {
            // midOrdinateDistance and useNonDestructiveBreakline are ignored here: each entity's
            // outline is used as it comes, and Rebuild later keeps or drops whole triangles by
            // their centroid. In Civil 3D the mid-ordinate distance sets how finely curves are
            // broken into chords, and a non-destructive boundary cuts triangles along the boundary
            // line.
            var op = new SurfaceOperationAddBoundary { BoundaryType = type };
            foreach (ObjectId id in boundaryEntities)
            {
                var e = (AutoCAD.DatabaseServices.Entity)id.Open(OpenMode.ForRead);
                op.Boundaries.Add(new SurfaceBoundary { BoundaryType = type, Vertices = new Point3dCollection(e.Outline().ToArray()) });
            }
            surface.BoundaryOperations.Add(op);
            return op;
        }

        public IEnumerator<SurfaceOperationAddBoundary> GetEnumerator() => surface.BoundaryOperations.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class SurfaceBreakline
    {
        public Point3dCollection Vertices { get; set; } = new Point3dCollection();
    }

    /// <summary>One addition of breaklines (for example from one file).</summary>
    public partial class SurfaceOperationAddBreakline : IEnumerable<SurfaceBreakline>
    {
        public List<SurfaceBreakline> Breaklines { get; set; } = new List<SurfaceBreakline>();
        public SurfaceBreaklineType BreaklineType { get; set; }
        public string FileName { get; set; }
        public int Count => Breaklines.Count;
        public SurfaceBreakline this[int index] => Breaklines[index];
        public IEnumerator<SurfaceBreakline> GetEnumerator() => Breaklines.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class SurfaceDefinitionBreaklines
    {
        private readonly TinSurface surface;
        internal SurfaceDefinitionBreaklines(TinSurface surface) { this.surface = surface; }

        public int Count => surface.BreaklineOperations.Count;
        public SurfaceOperationAddBreakline this[int index] => surface.BreaklineOperations[index];

        /// <summary>Reads a breakline file: a line "N,x,y,z" starts a breakline, ",x,y,z" continues it.</summary>
        public SurfaceOperationAddBreakline AddBreaklinesFromFile(string fileName)
        {
            var op = new SurfaceOperationAddBreakline { FileName = fileName };
            List<Point3d> current = null;
            foreach (var line in File.ReadAllLines(fileName).Where(l => l.Trim().Length > 0))
            {
                var f = line.Split(',');
                if (f.Length < 4) continue;
                if (f[0].Trim().Length > 0 || current == null) { current = new List<Point3d>(); op.Breaklines.Add(new SurfaceBreakline()); }
                current.Add(new Point3d(TinSurface.Number(f[1]), TinSurface.Number(f[2]), TinSurface.Number(f[3])));
                op.Breaklines[op.Breaklines.Count - 1].Vertices = new Point3dCollection(current.ToArray());
            }
            surface.BreaklineOperations.Add(op);
            return op;
        }
    }

    /// <summary>A point file format: the order of the point's number (P), easting (E), northing (N),
    /// elevation (Z) and description (D), and the separator.</summary>
    public partial class PointFileFormat
    {
        internal PointFileFormat(string name, string columns, char separator) { Name = name; Columns = columns; Separator = separator; }
        public string Name { get; }
        internal string Columns { get; }
        internal char Separator { get; }
    }

    public partial class PointFileFormatCollection
    {
        private static readonly PointFileFormat[] Formats =
        {
            new PointFileFormat("PNEZD (comma delimited)", "PNEZD", ','), new PointFileFormat("PNEZD (space delimited)", "PNEZD", ' '),
            new PointFileFormat("PENZD (comma delimited)", "PENZD", ','), new PointFileFormat("PENZD (space delimited)", "PENZD", ' '),
            new PointFileFormat("PNEZ (comma delimited)", "PNEZ", ','), new PointFileFormat("PNEZ (space delimited)", "PNEZ", ' '),
            new PointFileFormat("PENZ (comma delimited)", "PENZ", ','), new PointFileFormat("PENZ (space delimited)", "PENZ", ' '),
            new PointFileFormat("ENZ (comma delimited)", "ENZ", ','), new PointFileFormat("ENZ (space delimited)", "ENZ", ' '),
            new PointFileFormat("NEZ (comma delimited)", "NEZ", ','), new PointFileFormat("NEZ (space delimited)", "NEZ", ' '),
            // Formats a drawing's template defines: point, X (easting), Y (northing), Z by commas; X Y Z by blanks.
            new PointFileFormat("pfpoint2200", "PENZ", ','), new PointFileFormat("XYZ", "ENZ", ' '),
        };

        /// <summary>
        /// The database argument is ignored: every drawing gets the same fixed list of formats
        /// above, whereas Civil 3D returns the point file formats defined in the given drawing.
        /// </summary>
        public static PointFileFormatCollection GetPointFileFormats(Database database) => new PointFileFormatCollection();

        public PointFileFormat this[string name] => Formats.FirstOrDefault(f => f.Name == name) ?? throw new ArgumentException($"No point file format named {name}.");
        public bool Contains(string name) => Formats.Any(f => f.Name == name);
    }

    public partial class PointFilesDefinition
    {
        private readonly TinSurface surface;
        internal PointFilesDefinition(TinSurface surface) { this.surface = surface; }

        public void AddPointFile(string fileName, PointFileFormat format)
        {
            foreach (var line in File.ReadAllLines(fileName).Where(l => l.Trim().Length > 0))
            {
                var f = line.Split(new[] { format.Separator }, StringSplitOptions.RemoveEmptyEntries);
                double Col(char c) => TinSurface.Number(f[format.Columns.IndexOf(c)]);
                surface.Points.Add(new Point3d(Col('E'), Col('N'), Col('Z')));
            }
        }
    }

    public partial class SurfaceBuildOptions
    {
        public bool NeedConvertBreaklines { get; set; }
    }

    public partial class TinSurfaceVertex
    {
        internal TinSurfaceVertex(Point3d location, int index) { Location = location; Index = index; }
        public Point3d Location { get; }
        internal int Index { get; }
    }

    public partial class TinSurfaceEdge
    {
        internal TinSurfaceEdge(TinSurfaceVertex v1, TinSurfaceVertex v2) { Vertex1 = v1; Vertex2 = v2; }
        public TinSurfaceVertex Vertex1 { get; }
        public TinSurfaceVertex Vertex2 { get; }

        /// <summary>The edge's key, the same for both triangles that share it.</summary>
        private int ATTP_Edge => Math.Min(Vertex1.Index, Vertex2.Index) * 1000003 + Math.Max(Vertex1.Index, Vertex2.Index);
    }

    public partial class TinSurfaceTriangle
    {
        internal TinSurfaceTriangle(TinSurfaceVertex v1, TinSurfaceVertex v2, TinSurfaceVertex v3) { Vertex1 = v1; Vertex2 = v2; Vertex3 = v3; }
        public TinSurfaceVertex Vertex1 { get; }
        public TinSurfaceVertex Vertex2 { get; }
        public TinSurfaceVertex Vertex3 { get; }
        public TinSurfaceEdge Edge1 => new TinSurfaceEdge(Vertex1, Vertex2);
        public TinSurfaceEdge Edge2 => new TinSurfaceEdge(Vertex2, Vertex3);
        public TinSurfaceEdge Edge3 => new TinSurfaceEdge(Vertex3, Vertex1);
    }

    public partial class TinSurfaceTriangleCollection : List<TinSurfaceTriangle> { }
    public partial class TinSurfaceVertexCollection : List<TinSurfaceVertex> { }

    public partial class TinSurfaceProperties
    {
        public int NumberOfPoints { get; internal set; }
        public int NumberOfTriangles { get; internal set; }
        public double MinimumElevation { get; internal set; }
        public double MaximumElevation { get; internal set; }
    }

    public partial class TinSurface : Surface
    {
        public List<Point3d> Points { get; set; } = new List<Point3d>();
        public List<SurfaceOperationAddBreakline> BreaklineOperations { get; set; } = new List<SurfaceOperationAddBreakline>();
        public SurfaceBuildOptions BuildOptions { get; set; } = new SurfaceBuildOptions();

        [JsonIgnore] private List<int[]> triangles;
        [JsonIgnore] private List<Point3d> nodes;

        [JsonIgnore] public PointFilesDefinition PointFilesDefinition => new PointFilesDefinition(this);
        [JsonIgnore] public SurfaceDefinitionBreaklines BreaklinesDefinition => new SurfaceDefinitionBreaklines(this);

        internal static double Number(string text)
            => double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture);

        public static ObjectId Create(Database database, string surfaceName)
        {
            var doc = CivilDocument.GetCivilDocument(database);
            if (doc.GetSurfaceIds().Cast<ObjectId>().Any(id => ((Surface)id.Open(OpenMode.ForRead)).Name == surfaceName))
                throw new ArgumentException($"A surface named {surfaceName} exists.");
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(database).Open(OpenMode.ForWrite);
            return ms.AppendEntity(new TinSurface { Name = surfaceName, StyleId = doc.Styles.SurfaceStyles[0] });
        }

        /// <summary>Triangulates the source points and drops the triangles outside the boundaries.</summary>
        public override void Rebuild()
        {
            var pts = Points.Concat(BreaklineOperations.SelectMany(o => o.Breaklines).SelectMany(b => b.Vertices))
                .Where(p => !Boundaries.Any(b => b.BoundaryType == SurfaceBoundaryType.DataClip) || InsideBoundaries(new Point2d(p.X, p.Y)))
                .GroupBy(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6))).Select(g => g.Last()).ToList();
            nodes = pts;
            triangles = Delaunay.Triangulate(pts.Select(p => new Point2d(p.X, p.Y)).ToList())
                .Where(t => InsideBoundaries(new Point2d((pts[t[0]].X + pts[t[1]].X + pts[t[2]].X) / 3, (pts[t[0]].Y + pts[t[1]].Y + pts[t[2]].Y) / 3))).ToList();
        }

        private void Built() { if (triangles == null) Rebuild(); }

        internal List<Point3d[]> TriangleCorners()
        {
            Built();
            return triangles.Select(t => new[] { nodes[t[0]], nodes[t[1]], nodes[t[2]] }).ToList();
        }

        public override double FindElevationAtXY(double x, double y)
        {
            foreach (var t in TriangleCorners())
                if (Delaunay.PlaneZ(t, x, y, out var z)) return z;
            throw new PointNotOnEntityException($"The point ({x}, {y}) is not on the surface.");
        }

        public TinSurfaceVertexCollection Vertices
        {
            get
            {
                Built();
                var used = new HashSet<int>(triangles.SelectMany(t => t));
                var c = new TinSurfaceVertexCollection();
                c.AddRange(used.OrderBy(i => i).Select(i => new TinSurfaceVertex(nodes[i], i)));
                return c;
            }
        }

        public TinSurfaceTriangleCollection GetTriangles(bool includeHiddenTriangles)
        {
            // includeHiddenTriangles is ignored: triangles inside hide boundaries were already
            // removed by Rebuild, so they are never returned, whereas Civil 3D returns hidden
            // triangles when the flag is true.
            Built();
            var c = new TinSurfaceTriangleCollection();
            c.AddRange(triangles.Select(t => new TinSurfaceTriangle(new TinSurfaceVertex(nodes[t[0]], t[0]), new TinSurfaceVertex(nodes[t[1]], t[1]), new TinSurfaceVertex(nodes[t[2]], t[2]))));
            return c;
        }

        public TinSurfaceProperties GetTinProperties()
        {
            Built();
            var used = triangles.SelectMany(t => t).Distinct().Select(i => nodes[i]).ToList();
            return new TinSurfaceProperties { NumberOfPoints = used.Count, NumberOfTriangles = triangles.Count, MinimumElevation = used.Select(p => p.Z).DefaultIfEmpty(0).Min(), MaximumElevation = used.Select(p => p.Z).DefaultIfEmpty(0).Max() };
        }

        /// <summary>Draws the surface's border(s) as 3D polylines in model space: the edges that only one triangle has, chained.</summary>
        public ObjectIdCollection ExtractBorder(SurfaceExtractionSettingsType settingsType)
        {
            Built();
            var edges = triangles.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
            var shared = new HashSet<(int, int)>(edges.Where(e => edges.Contains((e.Item2, e.Item1))));
            var next = edges.Where(e => !shared.Contains(e)).ToDictionary(e => e.Item1, e => e.Item2);
            var ids = new ObjectIdCollection();
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(Database).Open(OpenMode.ForWrite);
            while (next.Count > 0)
            {
                var loop = new Point3dCollection();
                int start = next.Keys.First(), at = start;
                do { loop.Add(nodes[at]); int to = next[at]; next.Remove(at); at = to; } while (at != start && next.ContainsKey(at));
                ids.Add(ms.AppendEntity(new Polyline3d(Poly3dType.SimplePoly, loop, true) { Layer = Layer }));
            }
            return ids;
        }

        internal override IList<Point3d> Outline()
        {
            Built();
            return triangles.SelectMany(t => t).Distinct().Select(i => nodes[i]).ToList();
        }

        internal override void Loaded() => triangles = null;
    }

    public partial class VolumeSurfaceProperties
    {
        public ObjectId BaseSurface { get; internal set; }
        public ObjectId ComparisonSurface { get; internal set; }
        public double UnadjustedCutVolume { get; internal set; }
        public double UnadjustedFillVolume { get; internal set; }
        public double UnadjustedNetVolume => UnadjustedFillVolume - UnadjustedCutVolume;
    }

    public partial class SurfaceVolumeInfo
    {
        public double Cut { get; internal set; }
        public double Fill { get; internal set; }
        public double Net => Fill - Cut;
    }

    /// <summary>The difference of two surfaces (comparison minus base), triangulated on both surfaces' points.</summary>
    public partial class TinVolumeSurface : Surface
    {
        public ObjectId BaseSurface { get; set; }
        public ObjectId ComparisonSurface { get; set; }

        [JsonIgnore] private List<Point3d[]> triangles;

        private Surface Base => (Surface)BaseSurface.Open(OpenMode.ForRead);
        private Surface Comparison => (Surface)ComparisonSurface.Open(OpenMode.ForRead);

        public override void Rebuild()
        {
            var pts = new List<Point3d>();
            foreach (var p in Base.Outline().Concat(Comparison.Outline()))
                try { pts.Add(new Point3d(p.X, p.Y, Comparison.FindElevationAtXY(p.X, p.Y) - Base.FindElevationAtXY(p.X, p.Y))); }
                catch (PointNotOnEntityException) { }
            pts = pts.GroupBy(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6))).Select(g => g.First()).ToList();
            triangles = Delaunay.Triangulate(pts.Select(p => new Point2d(p.X, p.Y)).ToList()).Select(t => new[] { pts[t[0]], pts[t[1]], pts[t[2]] })
                .Where(t => InsideBoundaries(new Point2d((t[0].X + t[1].X + t[2].X) / 3, (t[0].Y + t[1].Y + t[2].Y) / 3))).ToList();
        }

        internal List<Point3d[]> Triangles { get { if (triangles == null) Rebuild(); return triangles; } }

        public override double FindElevationAtXY(double x, double y) => Comparison.FindElevationAtXY(x, y) - Base.FindElevationAtXY(x, y);

        public VolumeSurfaceProperties GetVolumeProperties()
        {
            double cut = 0, fill = 0;
            foreach (var t in Triangles) Delaunay.CutFill(t, ref cut, ref fill);
            return new VolumeSurfaceProperties { BaseSurface = BaseSurface, ComparisonSurface = ComparisonSurface, UnadjustedCutVolume = cut, UnadjustedFillVolume = fill };
        }

        public TinSurfaceProperties GetTinProperties()
            => new TinSurfaceProperties { NumberOfPoints = Triangles.SelectMany(t => t).Distinct().Count(), NumberOfTriangles = Triangles.Count };

        /// <summary>Cut and fill inside a (convex) polygon: the triangles clipped to it.</summary>
        public SurfaceVolumeInfo GetBoundedVolumes(Point3dCollection polygon)
        {
            double cut = 0, fill = 0;
            var clip = polygon.Cast<Point3d>().Select(p => new Point2d(p.X, p.Y)).ToList();
            if (clip.Count > 1 && clip[0] == clip[clip.Count - 1]) clip.RemoveAt(clip.Count - 1);
            foreach (var t in Triangles)
            {
                var piece = Delaunay.Clip(t.ToList(), clip);
                for (int i = 1; i + 1 < piece.Count; i++) Delaunay.CutFill(new[] { piece[0], piece[i], piece[i + 1] }, ref cut, ref fill);
            }
            return new SurfaceVolumeInfo { Cut = cut, Fill = fill };
        }

        internal override IList<Point3d> Outline() => Triangles.SelectMany(t => t).Distinct().ToList();

        /// <summary>The surface as its COM object sees it.</summary>
        [JsonIgnore] public new object AcadObject => new AECC.Interop.Land.AeccTinVolumeSurface(this);

        internal override void Loaded() => triangles = null;
    }

    public partial class GridSurfaceProperties
    {
        public double SpacingX { get; internal set; }
        public double SpacingY { get; internal set; }
        public double Orientation { get; internal set; }
    }

    /// <summary>The difference of two surfaces sampled on a grid; elevations between nodes are bilinear.</summary>
    public partial class GridVolumeSurface : Surface
    {
        public ObjectId BaseSurface { get; set; }
        public ObjectId ComparisonSurface { get; set; }
        public double SpacingX { get; set; } = 1;
        public double SpacingY { get; set; } = 1;
        public double Orientation { get; set; }

        private double Delta(double x, double y)
            => ((Surface)ComparisonSurface.Open(OpenMode.ForRead)).FindElevationAtXY(x, y) - ((Surface)BaseSurface.Open(OpenMode.ForRead)).FindElevationAtXY(x, y);

        /// <summary>The grid's own axes are turned by Orientation about the origin.</summary>
        public override double FindElevationAtXY(double x, double y)
        {
            double c = Math.Cos(Orientation), s = Math.Sin(Orientation);
            double u = (x * c + y * s) / SpacingX, v = (-x * s + y * c) / SpacingY;
            double i = Math.Floor(u), j = Math.Floor(v), fu = u - i, fv = v - j;
            double Node(double a, double b) => Delta(a * SpacingX * c - b * SpacingY * s, a * SpacingX * s + b * SpacingY * c);
            return (1 - fu) * (1 - fv) * Node(i, j) + fu * (1 - fv) * Node(i + 1, j) + (1 - fu) * fv * Node(i, j + 1) + fu * fv * Node(i + 1, j + 1);
        }

        /// <summary>The grid covers its base surface.</summary>
        internal override IList<Point3d> Outline() => ((Surface)BaseSurface.Open(OpenMode.ForRead)).Outline();

        public GridSurfaceProperties GetGridProperties() => new GridSurfaceProperties { SpacingX = SpacingX, SpacingY = SpacingY, Orientation = Orientation };

        /// <summary>Cut and fill over the cells whose four nodes are all on both surfaces.</summary>
        public VolumeSurfaceProperties GetVolumeProperties()
        {
            double cut = 0, fill = 0;
            var b = (Surface)BaseSurface.Open(OpenMode.ForRead);
            var ext = Extents3d.Of(b.Outline());
            double c = Math.Cos(Orientation), s = Math.Sin(Orientation), r = Math.Max(ext.MaxPoint.X - ext.MinPoint.X, ext.MaxPoint.Y - ext.MinPoint.Y) + Math.Abs(ext.MinPoint.X) + Math.Abs(ext.MinPoint.Y);
            for (double i = Math.Floor(-r / SpacingX); i < r / SpacingX; i++)
                for (double j = Math.Floor(-r / SpacingY); j < r / SpacingY; j++)
                {
                    var corners = new[] { (i, j), (i + 1, j), (i + 1, j + 1), (i, j + 1) }.Select(n => new Point2d(n.Item1 * SpacingX * c - n.Item2 * SpacingY * s, n.Item1 * SpacingX * s + n.Item2 * SpacingY * c)).ToList();
                    if (corners.Any(p => p.X < ext.MinPoint.X || p.X > ext.MaxPoint.X || p.Y < ext.MinPoint.Y || p.Y > ext.MaxPoint.Y)) continue;
                    try
                    {
                        double d = corners.Average(p => Delta(p.X, p.Y)) * SpacingX * SpacingY;
                        if (d > 0) fill += d; else cut -= d;
                    }
                    catch (PointNotOnEntityException) { }
                }
            return new VolumeSurfaceProperties { BaseSurface = BaseSurface, ComparisonSurface = ComparisonSurface, UnadjustedCutVolume = cut, UnadjustedFillVolume = fill };
        }
    }

    /// <summary>Delaunay triangulation (Bowyer-Watson) and the plane arithmetic of triangles.</summary>
    internal static class Delaunay
    {
        /// <summary>Triangles as index triples into the points, counter-clockwise.</summary>
        public static List<int[]> Triangulate(List<Point2d> pts)
        {
            int n = pts.Count;
            if (n < 3) return new List<int[]>();
            double minX = pts.Min(p => p.X), minY = pts.Min(p => p.Y), maxX = pts.Max(p => p.X), maxY = pts.Max(p => p.Y);
            double d = Math.Max(maxX - minX, maxY - minY) * 20 + 1, mx = (minX + maxX) / 2, my = (minY + maxY) / 2;
            var all = new List<Point2d>(pts) { new Point2d(mx - d, my - d), new Point2d(mx + d, my - d), new Point2d(mx, my + d) };
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                var p = all[i];
                var bad = tris.Where(t => InCircle(all[t[0]], all[t[1]], all[t[2]], p)).ToList();
                var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
                var boundary = edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList();
                foreach (var t in bad) tris.Remove(t);
                foreach (var e in boundary) tris.Add(new[] { e.Item1, e.Item2, i });
            }
            return tris.Where(t => t.All(v => v < n) && Cross(all[t[0]], all[t[1]], all[t[2]]) > 1e-12).ToList();
        }

        private static double Cross(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        /// <summary>Whether p lies inside the circle through a, b, c (taken counter-clockwise).</summary>
        private static bool InCircle(Point2d a, Point2d b, Point2d c, Point2d p)
        {
            if (Cross(a, b, c) < 0) (b, c) = (c, b);
            double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y, cx = c.X - p.X, cy = c.Y - p.Y;
            return (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay) > 1e-12;
        }

        /// <summary>The elevation of the triangle's plane at (x, y), when (x, y) lies in the triangle.</summary>
        public static bool PlaneZ(Point3d[] t, double x, double y, out double z)
        {
            z = 0;
            double det = (t[1].Y - t[2].Y) * (t[0].X - t[2].X) + (t[2].X - t[1].X) * (t[0].Y - t[2].Y);
            if (Math.Abs(det) < 1e-15) return false;
            double l1 = ((t[1].Y - t[2].Y) * (x - t[2].X) + (t[2].X - t[1].X) * (y - t[2].Y)) / det;
            double l2 = ((t[2].Y - t[0].Y) * (x - t[2].X) + (t[0].X - t[2].X) * (y - t[2].Y)) / det;
            double l3 = 1 - l1 - l2;
            const double eps = -1e-9;
            if (l1 < eps || l2 < eps || l3 < eps) return false;
            z = l1 * t[0].Z + l2 * t[1].Z + l3 * t[2].Z;
            return true;
        }

        /// <summary>Adds the volume above zero (fill) and below zero (cut) of a triangle whose Z is a difference.</summary>
        public static void CutFill(Point3d[] t, ref double cut, ref double fill)
        {
            fill += Integral(Positive(t.ToList()));
            cut += Integral(Positive(t.Select(p => new Point3d(p.X, p.Y, -p.Z)).ToList()));
        }

        /// <summary>The volume under a planar polygon (its Z) over its plan area.</summary>
        private static double Integral(List<Point3d> poly)
        {
            double v = 0;
            for (int i = 1; i + 1 < poly.Count; i++)
            {
                double area = Math.Abs(Cross(new Point2d(poly[0].X, poly[0].Y), new Point2d(poly[i].X, poly[i].Y), new Point2d(poly[i + 1].X, poly[i + 1].Y))) / 2;
                v += area * (poly[0].Z + poly[i].Z + poly[i + 1].Z) / 3;
            }
            return v;
        }

        /// <summary>The part of a planar polygon where Z is not negative.</summary>
        private static List<Point3d> Positive(List<Point3d> poly)
        {
            var r = new List<Point3d>();
            for (int i = 0; i < poly.Count; i++)
            {
                var a = poly[i]; var b = poly[(i + 1) % poly.Count];
                if (a.Z >= 0) r.Add(a);
                if ((a.Z >= 0) != (b.Z >= 0)) { double t = a.Z / (a.Z - b.Z); r.Add(a + (b - a) * t); }
            }
            return r;
        }

        /// <summary>A polygon clipped to a convex polygon (Sutherland-Hodgman), Z interpolated.</summary>
        public static List<Point3d> Clip(List<Point3d> subject, List<Point2d> clip)
        {
            var output = subject;
            bool ccw = clip.Count > 2 && Enumerable.Range(0, clip.Count).Sum(i => clip[i].X * clip[(i + 1) % clip.Count].Y - clip[(i + 1) % clip.Count].X * clip[i].Y) > 0;
            for (int k = 0; k < clip.Count && output.Count > 0; k++)
            {
                var c1 = clip[k]; var c2 = clip[(k + 1) % clip.Count];
                double Side(Point3d p) => ((c2.X - c1.X) * (p.Y - c1.Y) - (c2.Y - c1.Y) * (p.X - c1.X)) * (ccw ? 1 : -1);
                var input = output;
                output = new List<Point3d>();
                for (int i = 0; i < input.Count; i++)
                {
                    var a = input[i]; var b = input[(i + 1) % input.Count];
                    double sa = Side(a), sb = Side(b);
                    if (sa >= 0) output.Add(a);
                    if ((sa >= 0) != (sb >= 0)) output.Add(a + (b - a) * (sa / (sa - sb)));
                }
            }
            return output;
        }
    }
}

namespace Autodesk.AECC.Interop.Land
{
    using Autodesk.Civil.DatabaseServices;

    public partial class AeccSurfaceStatistics
    {
        public int NumberOfPoints { get; internal set; }
        public int NumberOfTriangles { get; internal set; }
        public double MinX { get; internal set; }
        public double MinY { get; internal set; }
        public double MaxX { get; internal set; }
        public double MaxY { get; internal set; }
    }

    /// <summary>The COM view of a TIN volume surface: its statistics and its triangles.</summary>
    public partial class AeccTinVolumeSurface
    {
        private readonly TinVolumeSurface surface;
        internal AeccTinVolumeSurface(TinVolumeSurface surface) { this.surface = surface; }

        public AeccSurfaceStatistics Statistics
        {
            get
            {
                var pts = surface.Triangles.SelectMany(t => t).Distinct().ToList();
                return new AeccSurfaceStatistics
                {
                    NumberOfPoints = pts.Count, NumberOfTriangles = surface.Triangles.Count,
                    MinX = pts.Select(p => p.X).DefaultIfEmpty(0).Min(), MinY = pts.Select(p => p.Y).DefaultIfEmpty(0).Min(),
                    MaxX = pts.Select(p => p.X).DefaultIfEmpty(0).Max(), MaxY = pts.Select(p => p.Y).DefaultIfEmpty(0).Max(),
                };
            }
        }

        /// <summary>Nine numbers per triangle: x, y, z of each corner.</summary>
        public object OutputTriangles => surface.Triangles.SelectMany(t => t.SelectMany(p => new[] { p.X, p.Y, p.Z })).ToArray();
    }
}
