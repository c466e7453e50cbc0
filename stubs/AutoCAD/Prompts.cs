// Stand-in for the AutoCAD editor's prompts and selection (Autodesk.AutoCAD.EditorInput): not the real
// API. Each prompt writes its message and takes the next line of Editor.Answers (stubs/AcadHost fills
// it from standard input); with no line left the user has cancelled. Answers: text as typed; numbers;
// points as "x,y[,z]"; an entity as its handle (hex); a selection as handles separated by spaces or
// "all" (everything in the current space that passes the filter); a keyword by its name.
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public abstract partial class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AppendKeywordsToMessage { get; set; } = true;
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            // Each global keyword becomes its own local and display name here, and the message is
            // kept whole; AutoCAD instead takes the local names from the bracketed list in the
            // message and pairs them with the global keywords.
            foreach (var k in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(k);
        }
    }

    public partial class Keyword
    {
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public partial class KeywordCollection : IEnumerable
    {
        private readonly List<Keyword> keywords = new List<Keyword>();

        public string Default { get; set; }
        public int Count => keywords.Count;
        public Keyword this[int index] => keywords[index];

        public void Add(string globalAndLocalName) => Add(globalAndLocalName, globalAndLocalName, globalAndLocalName);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName);
        public void Add(string globalName, string localName, string displayName, bool visible = true, bool enabled = true)
            => keywords.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName, Visible = visible, Enabled = enabled });

        /// <summary>The keyword an answer names: its global or local name, or an unambiguous start of one.</summary>
        internal Keyword Match(string answer)
        {
            var exact = keywords.FirstOrDefault(k => k.Enabled && (string.Equals(k.GlobalName, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, answer, StringComparison.OrdinalIgnoreCase)));
            if (exact != null || answer.Length == 0) return exact;
            var starts = keywords.Where(k => k.Enabled && k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0] : null;
        }

        public IEnumerator GetEnumerator() => keywords.GetEnumerator();
        public override string ToString() => string.Join("/", keywords.Where(k => k.Visible).Select(k => k.DisplayName));
    }

    public partial class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public abstract partial class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        private double defaultValue;
        /// <summary>
        /// Setting the default also turns on UseDefaultValue here; in AutoCAD the two are separate,
        /// and UseDefaultValue must be set for the default to take effect.
        /// </summary>
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
    }

    public partial class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
    }

    public partial class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        private int defaultValue;
        /// <summary>
        /// As with the double prompt, setting the default also sets UseDefaultValue, which AutoCAD
        /// does not do.
        /// </summary>
        public int DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public partial class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
    }

    public partial class PromptEntityOptions : PromptOptions
    {
        private readonly List<(Type Type, bool Exact)> allowed = new List<(Type, bool)>();
        private string rejectMessage = "";

        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }

        public void SetRejectMessage(string message) => rejectMessage = message;

        public void AddAllowedClass(Type type, bool match)
        {
            if (rejectMessage.Length == 0) throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "SetRejectMessage first.");
            allowed.Add((type, match));
        }

        internal string RejectMessage => rejectMessage;
        internal bool Allows(DBObject obj) => allowed.Count == 0 || allowed.Any(a => a.Exact ? obj.GetType() == a.Type : a.Type.IsInstanceOfType(obj));
    }

    public partial class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "Select objects: ";
        public bool SingleOnly { get; set; }
        public bool SelectEverythingInAperture { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public partial class PromptSaveFileOptions : PromptStringOptions
    {
        public PromptSaveFileOptions(string message) : base(message) { }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string DialogCaption { get; set; }
    }

    public partial class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() => $"({Status},{StringResult})";
    }

    public partial class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) { Value = value; }
        public double Value { get; }
    }

    public partial class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value) : base(status, stringResult) { Value = value; }
        public int Value { get; }
    }

    public partial class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) { Value = value; }
        public Point3d Value { get; }
    }

    public partial class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d pickedPoint) : base(status, stringResult) { ObjectId = id; PickedPoint = pickedPoint; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public partial class PromptFileNameResult : PromptResult
    {
        internal PromptFileNameResult(PromptStatus status, string stringResult) : base(status, stringResult) { }
    }

    public partial class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public partial class SelectedObject
    {
        public SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public partial class SelectionSet : IEnumerable
    {
        private readonly ObjectId[] ids;

        private SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids);

        public int Count => ids.Length;
        public SelectedObject this[int index] => new SelectedObject(ids[index]);
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
        public IEnumerator GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
    }

    /// <summary>A filter of DXF group codes, tested against each entity: type names (0), layer (8), block
    /// name (2), colour (62), handle (5), application of the extended data (1001), and the -4 operators
    /// &lt;AND &lt;OR &lt;XOR &lt;NOT. Texts are wildcard patterns (* ? # @ . ~ [ ] and comma lists).</summary>
    public partial class SelectionFilter
    {
        private readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }

        internal bool Matches(Entity entity)
        {
            int pos = 0;
            return All(entity, ref pos, null);
        }

        /// <summary>Tests the values up to the closing operator (or the end): all must hold.</summary>
        private bool All(Entity e, ref int pos, string closing) => Group(e, ref pos, closing).All(r => r);

        private List<bool> Group(Entity e, ref int pos, string closing)
        {
            var results = new List<bool>();
            while (pos < values.Length)
            {
                var v = values[pos++];
                if (v.TypeCode == (short)DxfCode.Operator)
                {
                    var op = ((string)v.Value).Trim().ToUpperInvariant();
                    if (op == closing) return results;
                    var inner = Group(e, ref pos, op.TrimStart('<') + ">");
                    switch (op)
                    {
                        case "<AND": results.Add(inner.All(r => r)); break;
                        case "<OR": results.Add(inner.Any(r => r)); break;
                        case "<XOR": results.Add(inner.Count(r => r) == 1); break;
                        case "<NOT": results.Add(!inner.All(r => r)); break;
                        // Only the four logical groupings are known here, so relational -4
                        // operators that AutoCAD accepts, such as "<", ">=" or "=", throw in this
                        // stub.
                        default: throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, $"Unknown filter operator {op}");
                    }
                }
                else results.Add(Test(e, v));
            }
            return results;
        }

        private static bool Test(Entity e, TypedValue v)
        {
            switch (v.TypeCode)
            {
                case (short)DxfCode.Start: return Wildcard(Runtime.RXClass.GetClass(e.GetType()).DxfName, (string)v.Value);
                case (short)DxfCode.LayerName: return Wildcard(e.Layer ?? "", (string)v.Value);
                case (short)DxfCode.BlockName: return e is BlockReference br && Wildcard(br.Name, (string)v.Value);
                case (short)DxfCode.Handle: return string.Equals(e.Handle.ToString(), (string)v.Value, StringComparison.OrdinalIgnoreCase);
                case (short)DxfCode.Color: return e.ColorIndex == Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                case (short)DxfCode.ExtendedDataRegAppName:
                    return e.XData != null && e.XData.AsArray().Any(x => x.TypeCode == (short)DxfCode.ExtendedDataRegAppName && Wildcard((string)x.Value, (string)v.Value));
                case 67: return (Convert.ToInt32(v.Value, CultureInfo.InvariantCulture) == 1) == (e.Database != null && e.OwnerId == SymbolUtilityServices.GetBlockPaperSpaceId(e.Database));
                // Only the group codes listed above can be tested; AutoCAD selection filters also
                // accept many other group codes that throw here.
                default: throw new Runtime.Exception(Runtime.ErrorStatus.InvalidDxfCode, $"Filter code {v.TypeCode} is not supported here.");
            }
        }

        /// <summary>AutoCAD's wildcards: a comma separates patterns; ~ first negates one.</summary>
        internal static bool Wildcard(string text, string patterns)
        {
            foreach (var raw in patterns.Split(','))
            {
                var p = raw.Trim();
                bool negate = p.StartsWith("~") && p.Length > 1;
                if (negate) p = p.Substring(1);
                var rx = "^" + Regex.Replace(p, @"`(.)|[*?#@.\[\]]|[^*?#@.\[\]`]+", m =>
                    m.Groups[1].Success ? Regex.Escape(m.Groups[1].Value)
                    : m.Value == "*" ? ".*" : m.Value == "?" ? "." : m.Value == "#" ? "[0-9]" : m.Value == "@" ? "[A-Za-z]" : m.Value == "." ? "[^A-Za-z0-9]"
                    : m.Value == "[" || m.Value == "]" ? m.Value : Regex.Escape(m.Value)) + "$";
                if (Regex.IsMatch(text, rx, RegexOptions.IgnoreCase) != negate) return true;
            }
            return false;
        }
    }
}
