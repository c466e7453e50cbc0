// Stand-in for AutoCAD texts, attributes, block references, tables and viewports
// (Autodesk.AutoCAD.DatabaseServices): not the real API. Plain data; a text's extents come from its
// height and length (no fonts here: a character is taken as wide as its height times the width
// factor), a block reference's from its block's entities through its transform.
using System.Collections;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    /// <summary>
    /// Has no BaseAlign, BaseMid or BaseFit (3 to 5), which AutoCAD defines; the Justify getter
    /// below can still return those numbers, as unnamed values of this enum.
    /// </summary>
    public enum AttachmentPoint { BaseLeft = 0, BaseCenter = 1, BaseRight = 2, TopLeft = 7, TopCenter = 8, TopRight = 9, MiddleLeft = 10, MiddleCenter = 11, MiddleRight = 12, BottomLeft = 13, BottomCenter = 14, BottomRight = 15 }

    public partial class DBText : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public string TextString { get; set; } = "";
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public ObjectId TextStyleId { get; set; }

        /// <summary>Sets both modes from an attachment point, as the real property does.</summary>
        [JsonIgnore]
        public AttachmentPoint Justify
        {
            get => (AttachmentPoint)(VerticalMode == TextVerticalMode.TextBase ? (int)HorizontalMode : 7 + (3 - (int)VerticalMode) * 3 + (int)HorizontalMode);
            set
            {
                int v = (int)value;
                if (v < 7) { HorizontalMode = (TextHorizontalMode)v; VerticalMode = TextVerticalMode.TextBase; return; }
                HorizontalMode = (TextHorizontalMode)((v - 7) % 3);
                VerticalMode = (TextVerticalMode)(3 - (v - 7) / 3);
            }
        }

        /// <summary>The corner the text is drawn from: Position when left/base aligned, else worked back from AlignmentPoint.</summary>
        private Point3d Origin()
        {
            if (HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase) return Position;
            double w = TextWidth, dx = HorizontalMode == TextHorizontalMode.TextRight ? w : HorizontalMode == TextHorizontalMode.TextLeft ? 0 : w / 2;
            double dy = VerticalMode == TextVerticalMode.TextTop ? Height : VerticalMode == TextVerticalMode.TextVerticalMid || HorizontalMode == TextHorizontalMode.TextMid ? Height / 2 : 0;
            return AlignmentPoint - new Vector3d(dx * Math.Cos(Rotation) - dy * Math.Sin(Rotation), dx * Math.Sin(Rotation) + dy * Math.Cos(Rotation), 0);
        }

        private double TextWidth => (TextString ?? "").Length * Height * WidthFactor;

        internal override IList<Point3d> Outline()
        {
            var o = Origin();
            double c = Math.Cos(Rotation), s = Math.Sin(Rotation), w = TextWidth, h = Height;
            return new[] { o, o + new Vector3d(w * c, w * s, 0), o + new Vector3d(w * c - h * s, w * s + h * c, 0), o + new Vector3d(-h * s, h * c, 0) };
        }

        internal override bool IsClosedOutline => true;

        public override void TransformBy(Matrix3d m)
        {
            var dir = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(m);
            double scale = new Vector3d(0, 1, 0).TransformBy(m).Length;
            Position = Position.TransformBy(m);
            AlignmentPoint = AlignmentPoint.TransformBy(m);
            Rotation = (Math.Atan2(dir.Y, dir.X) + 2 * Math.PI) % (2 * Math.PI);
            Height *= scale;
        }

        /// <summary>Re-places the text after a change of its alignment (nothing to recompute here).</summary>
        public void AdjustAlignment(Database db) { }
    }

    public partial class AttributeDefinition : DBText
    {
        public AttributeDefinition() { }
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            Position = position; TextString = text; Tag = tag; Prompt = prompt; TextStyleId = style;
        }

        public string Tag { get; set; }
        public string Prompt { get; set; }
        public bool Invisible { get; set; }
        public bool Verifiable { get; set; }
        public bool LockPositionInBlock { get; set; }
    }

    public partial class AttributeReference : DBText
    {
        public string Tag { get; set; }
        public bool Invisible { get; set; }

        /// <summary>Takes the definition's tag, text and look, placed through the block reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
            Layer = definition.Layer;
            Color = definition.Color;
            Height = definition.Height;
            Rotation = definition.Rotation;
            WidthFactor = definition.WidthFactor;
            HorizontalMode = definition.HorizontalMode;
            VerticalMode = definition.VerticalMode;
            TextStyleId = definition.TextStyleId;
            Invisible = definition.Invisible;
            Position = definition.Position;
            AlignmentPoint = definition.AlignmentPoint;
            TransformBy(blockTransform);
        }
    }

    /// <summary>The attributes of a block reference, by id.</summary>
    public partial class AttributeCollection : IEnumerable
    {
        private readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public int Count => owner.AttributeIds.Count;
        public ObjectId this[int index] => owner.AttributeIds[index];

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (owner.Database == null) throw new Runtime.Exception(Runtime.ErrorStatus.NoDatabase);
            var id = owner.Database.Add(attribute, owner.ObjectId);
            owner.AttributeIds.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator() => owner.AttributeIds.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();
    }

    public partial class BlockReference : Entity
    {
        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId BlockTableRecord { get; set; }
        [JsonProperty] internal List<ObjectId> AttributeIds { get; private set; } = new List<ObjectId>();

        public string Name => BlockTableRecord.IsValid ? ((BlockTableRecord)BlockTableRecord.Open(OpenMode.ForRead)).Name : "";
        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        /// <summary>From block coordinates to the drawing: scale about the block's origin, rotate, move to Position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                var origin = BlockTableRecord.IsValid ? ((BlockTableRecord)BlockTableRecord.Open(OpenMode.ForRead)).Origin : Point3d.Origin;
                var scale = new Matrix3d(new double[] { ScaleFactors.X, 0, 0, 0, 0, ScaleFactors.Y, 0, 0, 0, 0, ScaleFactors.Z, 0, 0, 0, 0, 1 });
                return Matrix3d.Displacement(Position - Point3d.Origin) * Matrix3d.Rotation(Rotation, Normal, Point3d.Origin) * scale * Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }

        internal override IList<Point3d> Outline()
        {
            var pts = new List<Point3d>();
            if (!BlockTableRecord.IsValid) return pts;
            var m = BlockTransform;
            foreach (ObjectId id in (BlockTableRecord)BlockTableRecord.Open(OpenMode.ForRead))
                if (id.Open(OpenMode.ForRead) is Entity e && !(e is AttributeDefinition)) pts.AddRange(e.Outline().Select(p => p.TransformBy(m)));
            foreach (ObjectId id in AttributeCollection) pts.AddRange(((Entity)id.Open(OpenMode.ForRead)).Outline());
            if (pts.Count == 0) pts.Add(Position);
            return pts;
        }

        public override void TransformBy(Matrix3d m)
        {
            var dir = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(m);
            double s = dir.Length;
            Position = Position.TransformBy(m);
            Rotation = (Math.Atan2(dir.Y, dir.X) + 2 * Math.PI) % (2 * Math.PI);
            ScaleFactors = new Scale3d(ScaleFactors.X * s, ScaleFactors.Y * s, ScaleFactors.Z * s);
            foreach (ObjectId id in AttributeCollection) ((Entity)id.Open(OpenMode.ForWrite)).TransformBy(m);
        }

        /// <summary>
        /// An empty body in this stub, whereas AutoCAD marks the entity's graphics as modified so
        /// they are redrawn.
        /// </summary>
        public void RecordGraphicsModified(bool setModified) { }
    }

    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }

    public partial class CellBorder
    {
        public double Margin { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public partial class CellBorders
    {
        public CellBorder Top { get; set; } = new CellBorder();
        public CellBorder Bottom { get; set; } = new CellBorder();
        public CellBorder Left { get; set; } = new CellBorder();
        public CellBorder Right { get; set; } = new CellBorder();
        public CellBorder Horizontal { get; set; } = new CellBorder();
        public CellBorder Vertical { get; set; } = new CellBorder();
    }

    public partial class Cell
    {
        public object Value { get => TextString; set => TextString = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
        public string TextString { get; set; } = "";
        public double? TextHeight { get; set; }
        public CellAlignment? Alignment { get; set; }
        public ObjectId? TextStyleId { get; set; }
        public CellBorders Borders { get; set; } = new CellBorders();
    }

    public partial class CellRange
    {
        private CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            Table = table; TopRow = topRow; LeftColumn = leftColumn; BottomRow = bottomRow; RightColumn = rightColumn;
        }

        public Table Table { get; }
        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
            => new CellRange(table, topRow, leftColumn, bottomRow, rightColumn);
    }

    /// <summary>The cells of a table, by row and column.</summary>
    public partial class CellCollection
    {
        private readonly Table table;
        internal CellCollection(Table table) { this.table = table; }
        public Cell this[int row, int column] => table.CellAt(row, column);
    }

    /// <summary>A table: rows and columns of cells (first row on top), drawn downwards from Position.</summary>
    public partial class Table : Entity
    {
        [JsonProperty] private List<List<Cell>> cells = new List<List<Cell>>();
        [JsonProperty] private List<double> rowHeights = new List<double>();
        [JsonProperty] private List<double> columnWidths = new List<double>();
        [JsonProperty] private List<int[]> merged = new List<int[]>();

        public Point3d Position { get; set; }
        public ObjectId TableStyle { get; set; }
        public int Rows => rowHeights.Count;
        public int Columns => columnWidths.Count;
        public CellCollection Cells => new CellCollection(this);

        internal Cell CellAt(int row, int column)
        {
            if (row < 0 || row >= Rows || column < 0 || column >= Columns) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidIndex);
            return cells[row][column];
        }

        public void SetSize(int rows, int columns)
        {
            while (rowHeights.Count < rows) rowHeights.Add(rowHeights.Count > 0 ? rowHeights[rowHeights.Count - 1] : 1);
            while (columnWidths.Count < columns) columnWidths.Add(columnWidths.Count > 0 ? columnWidths[columnWidths.Count - 1] : 1);
            rowHeights.RemoveRange(rows, rowHeights.Count - rows);
            columnWidths.RemoveRange(columns, columnWidths.Count - columns);
            cells = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, columns).Select(c => r < cells.Count && c < cells[r].Count ? cells[r][c] : new Cell()).ToList()).ToList();
        }

        public void SetRowHeight(double height) { for (int i = 0; i < rowHeights.Count; i++) rowHeights[i] = height; }
        public void SetRowHeight(int row, double height) => rowHeights[row] = height;
        public void SetColumnWidth(double width) { for (int i = 0; i < columnWidths.Count; i++) columnWidths[i] = width; }
        public void SetColumnWidth(int column, double width) => columnWidths[column] = width;

        public void MergeCells(CellRange range) => merged.Add(new[] { range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn });

        /// <summary>Grows each row to the text heights of its cells (with their top and bottom margins).</summary>
        public void GenerateLayout()
        {
            // Rows are only ever grown here: a cell whose TextHeight is unset or whose text is
            // empty leaves its row unchanged, each text counts as a single line, and column widths
            // are never touched. AutoCAD instead takes text heights from the table style and wraps
            // text to the column width.
            for (int r = 0; r < Rows; r++)
                foreach (var cell in cells[r])
                    if (cell.TextHeight.HasValue && cell.TextString.Length > 0)
                        rowHeights[r] = Math.Max(rowHeights[r], cell.TextHeight.Value + cell.Borders.Top.Margin + cell.Borders.Bottom.Margin);
        }

        internal override IList<Point3d> Outline()
        {
            double w = columnWidths.Sum(), h = rowHeights.Sum();
            return new[] { Position, Position + new Vector3d(w, 0, 0), Position + new Vector3d(w, -h, 0), Position + new Vector3d(0, -h, 0) };
        }

        internal override bool IsClosedOutline => true;
        /// <summary>
        /// Only Position follows the matrix in this stub: any rotation or scale in it leaves the
        /// column widths and row heights unchanged, while AutoCAD transforms the whole table.
        /// </summary>
        public override void TransformBy(Matrix3d m) => Position = Position.TransformBy(m);
    }

    /// <summary>A paper-space viewport onto model space.</summary>
    public partial class Viewport : Entity
    {
        public Point3d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Point2d ViewCenter { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d ViewTarget { get; set; }
        public double ViewHeight { get; set; } = 1;
        public double TwistAngle { get; set; }
        public double CustomScale { get; set; } = 1;
        public double LensLength { get; set; } = 50;
        public bool PerspectiveOn { get; set; }
        public bool On { get; set; } = true;
        public int Number { get; set; }

        /// <summary>
        /// An empty body in this stub; in AutoCAD it refreshes what the viewport shows after its
        /// view properties change.
        /// </summary>
        public void UpdateDisplay() { }

        internal override IList<Point3d> Outline()
            => new[] { CenterPoint + new Vector3d(-Width / 2, -Height / 2, 0), CenterPoint + new Vector3d(Width / 2, -Height / 2, 0), CenterPoint + new Vector3d(Width / 2, Height / 2, 0), CenterPoint + new Vector3d(-Width / 2, Height / 2, 0) };

        internal override bool IsClosedOutline => true;
    }

    /// <summary>A view: what the editor's current view shows.</summary>
    public partial class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; } = 1;
        public double Width { get; set; } = 1;
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
    }
}
