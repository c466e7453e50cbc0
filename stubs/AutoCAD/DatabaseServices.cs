// Stand-in for Autodesk.AutoCAD.DatabaseServices: not the real API. Values passed to and from Lisp
// and the drawing database that stubs/AcadHost opens.
namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>DXF group codes (the numbers of the DXF file format).</summary>
    public enum DxfCode
    {
        Invalid = -9999, Operator = -4, FirstEntityId = -2, Start = 0, Text = 1, XRefPath = 1, ShapeName = 2,
        BlockName = 2, AttributeTag = 2, SymbolTableName = 2, Description = 3, TextFontFile = 3,
        AttributePrompt = 3, CLShapeName = 4, Handle = 5, LinetypeName = 6, TextStyleName = 7, LayerName = 8,
        CLShapeText = 9, XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30, Elevation = 38, Thickness = 39,
        Real = 40, TxtSize = 40, ViewportHeight = 40, TxtStyleXScale = 41, ViewWidth = 41, Angle = 50,
        LinetypeScale = 48, Visibility = 60, Color = 62, HasSubentities = 66, ViewportVisibility = 67,
        ViewportActive = 68, ViewportNumber = 69, Int16 = 70, Int32 = 90, ControlString = 102, SoftPointerId = 330,
        HardPointerId = 340, Subclass = 100, LineWeight = 370, PlotStyleNameType = 380, ColorRgb = 420,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003, ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005,
        ExtendedDataXCoordinate = 1010, ExtendedDataReal = 1040, ExtendedDataDist = 1041,
        ExtendedDataScale = 1042, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public override string ToString() => $"({TypeCode},{Value})";
    }

    public partial class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }

        public void Add(TypedValue value) => values.Add(value);
        public void Add(object value) => values.Add((TypedValue)value);
        public TypedValue[] AsArray() => values.ToArray();

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values);
        IEnumerator<TypedValue> IEnumerable<TypedValue>.GetEnumerator() => GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Nothing is freed here. In AutoCAD a result buffer releases its unmanaged chain on
        /// disposal.
        /// </summary>
        public void Dispose() { }
    }

    public sealed partial class ResultBufferEnumerator : IEnumerator<TypedValue>
    {
        private readonly List<TypedValue> values;
        private int index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values) { this.values = values; }

        public TypedValue Current => values[index];
        object System.Collections.IEnumerator.Current => Current;
        public bool MoveNext() => ++index < values.Count;
        public void Reset() => index = -1;
        public void Dispose() { }
    }

    public enum DwgVersion { Current, MC0To0, AC1800, AC1024, AC1027, AC1032, Newest = Current }

    /// <summary>A drawing database. Its contents and their JSON form (the .dwg here) grow in other files.</summary>
    public partial class Database : IDisposable
    {
        /// <summary>
        /// The noDocument argument is ignored here. In AutoCAD it decides whether the new database
        /// is tied to the current document.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BuildDefault(buildDefaultDrawing);
        }

        [Newtonsoft.Json.JsonIgnore] public string Filename { get; private set; } = "";

        /// <summary>
        /// The mode, code page flag and password are all ignored, and the file is read through
        /// LoadFrom. AutoCAD would parse a DWG file here.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            Filename = fileName;
            LoadFrom(fileName);
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
            => ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password);

        /// <summary>
        /// The version argument is ignored here. AutoCAD writes the DWG in the format that version
        /// names.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            Filename = fileName;
            SaveTo(fileName);
        }

        partial void BuildDefault(bool buildDefaultDrawing);
        partial void LoadFrom(string fileName);
        partial void SaveTo(string fileName);

        public void Dispose() { }
    }

    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
}
