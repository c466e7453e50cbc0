// Stand-in for the AutoCAD drawing database (Autodesk.AutoCAD.DatabaseServices): not the real API.
// A Database keeps its DBObjects by handle in memory; ObjectIds point into it; transactions hand out
// the objects and on Abort take back what was added in them. The drawing's JSON form (Newtonsoft,
// with type names) plays the .dwg: ReadDwgFile / SaveAs read and write it. As in AutoCAD,
// ObjectId.GetObject opens through the top transaction of its drawing and with none open throws
// NoActiveTransactions; the stand-in's own properties and lookups read objects through an internal
// path (ObjectId.Open) that asks for no transaction, as AutoCAD's own properties do.
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public partial struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    /// <summary>An object's identity: its database and its handle there.</summary>
    public partial struct ObjectId : IComparable<ObjectId>
    {
        internal ObjectId(Database database, long handle) { Database = database; HandleValue = handle; }

        internal long HandleValue { get; }
        public Database Database { get; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => HandleValue == 0;
        public bool IsValid => !IsNull && Database != null && Database.Objects.ContainsKey(HandleValue);
        public bool IsErased => IsValid && Database.Objects[HandleValue].IsErased;
        public Handle Handle => new Handle(HandleValue);
        public RXClass ObjectClass => IsValid ? RXClass.GetClass(Database.Objects[HandleValue].GetType()) : null;

        /// <summary>Opens the object through the top transaction of its drawing, as AutoCAD does: with none
        /// open it refuses (it lives in memory, so any mode hands out the same object).</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            if (!IsNull && Database?.TransactionManager.TopTransaction == null) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return Open(mode, openErased);
        }

        /// <summary>The stand-in's own read of an object, as AutoCAD's own properties read theirs: no transaction asked for.</summary>
        internal DBObject Open(OpenMode mode, bool openErased = false)
        {
            if (IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (!Database.Objects.TryGetValue(HandleValue, out var obj)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "The object is not in the drawing.");
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            return obj;
        }

        public static bool operator ==(ObjectId a, ObjectId b) => a.HandleValue == b.HandleValue && (a.IsNull || a.Database == b.Database);
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object obj) => obj is ObjectId id && this == id;
        public override int GetHashCode() => HandleValue.GetHashCode();
        public int CompareTo(ObjectId other) => HandleValue.CompareTo(other.HandleValue);
        public override string ToString() => $"({HandleValue})";
    }

    /// <summary>Writes an ObjectId as its handle; reads it back into the database being read. Only the
    /// drawing's own JSON form uses it (Database.JsonSettings); the real type carries no converter.</summary>
    internal sealed class ObjectIdJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ObjectId);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((ObjectId)value).HandleValue);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            long handle = Convert.ToInt64(reader.Value);
            return handle == 0 ? ObjectId.Null : new ObjectId(Database.Reading, handle);
        }
    }

    public partial class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    /// <summary>An object of the drawing. Its Database is set when it is added to one.</summary>
    public partial class DBObject : RXObject
    {
        [JsonProperty] internal long HandleValue { get; set; }
        [JsonIgnore] public Database Database { get; internal set; }
        public ObjectId OwnerId { get; set; }

        internal virtual void AddedToDatabase() { }
        internal virtual void Loaded() { }
        internal virtual void RemoveOwned(ObjectId id) { }
        [JsonIgnore] public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(Database, HandleValue);
        [JsonIgnore] public ObjectId Id => ObjectId;
        [JsonIgnore] public Handle Handle => new Handle(HandleValue);
        public bool IsErased { get; set; }
        /// <summary>
        /// Starts true, and a ForRead open does not clear it. No setter checks it, so an object
        /// read ForRead can still be changed here. In AutoCAD, an object opened ForRead is not
        /// write-enabled, and changing it throws NotOpenForWrite.
        /// </summary>
        [JsonIgnore] public bool IsWriteEnabled { get; private set; } = true;
        [JsonProperty] private TypedValue[] xdata;

        /// <summary>Extended data: for each registered application name (1001) the values after it.</summary>
        [JsonIgnore]
        public ResultBuffer XData
        {
            get => xdata == null || xdata.Length == 0 ? null : new ResultBuffer(xdata);
            set => SetXData(value?.AsArray() ?? new TypedValue[0]);
        }

        /// <summary>Setting xdata replaces only the groups of the applications named in the value.</summary>
        private void SetXData(TypedValue[] values)
        {
            var groups = Groups(xdata ?? new TypedValue[0]);
            foreach (var group in Groups(values))
            {
                if (Database != null && !string.IsNullOrEmpty(group.Key) && !Database.RegAppNames.Contains(group.Key))
                    throw new Runtime.Exception(ErrorStatus.RegisteredApplicationIdNotFound);
                if (group.Value.Count == 1) groups.Remove(group.Key);
                else groups[group.Key] = group.Value;
            }
            xdata = groups.SelectMany(g => g.Value).ToArray();
        }

        private static Dictionary<string, List<TypedValue>> Groups(TypedValue[] values)
        {
            var groups = new Dictionary<string, List<TypedValue>>(StringComparer.OrdinalIgnoreCase);
            List<TypedValue> current = null;
            foreach (var v in values)
            {
                if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName) groups[(string)v.Value] = current = new List<TypedValue>();
                current?.Add(v);
            }
            return groups;
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
            => Groups(xdata ?? new TypedValue[0]).TryGetValue(applicationName, out var g) ? new ResultBuffer(g.ToArray()) : null;

        public void UpgradeOpen() { IsWriteEnabled = true; }
        public void DowngradeOpen() { IsWriteEnabled = false; }

        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing) { IsErased = erasing; }
    }

    public static partial class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.GetBlockTable()[BlockTableRecord.ModelSpace];
        public static ObjectId GetBlockPaperSpaceId(Database db) => db.GetBlockTable()[BlockTableRecord.PaperSpace];

        /// <summary>Throws for a name that may not name a symbol (empty, too long, or with &lt;&gt;/\":;?*|,=`).</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            var bad = allowVerticalBar ? "<>/\\\":;?*,=`" : "<>/\\\":;?*|,=`";
            if (string.IsNullOrEmpty(name) || name.Length > 255 || name.IndexOfAny(bad.ToCharArray()) >= 0 || name.Trim() != name)
                throw new Runtime.Exception(ErrorStatus.InvalidInput, $"Invalid symbol name: {name}");
        }
    }

    public partial class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        private static Database workingDatabase;

        /// <summary>The database commands work on: the one set, else the active document's.</summary>
        public static Database WorkingDatabase
        {
            get => workingDatabase ?? ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
            set => workingDatabase = value;
        }

        /// <summary>The host loads the application a plug-in asks for (stubs/AcadHost registers its commands).</summary>
        public static event Action<string> ApplicationLoading;

        public void LoadApplication(string fileName, ApplicationLoadReasons reasons, bool printErrors, bool loadNow)
        {
            if (!File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FilerError, $"File not found: {fileName}");
            if (loadNow) ApplicationLoading?.Invoke(Path.GetFullPath(fileName));
        }

        /// <summary>Finds a file by its name as given, else beside the drawing.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            // The hint is ignored, and only the path as given and the drawing's folder are tried.
            // AutoCAD's FindFile also searches its support file search paths.
            if (File.Exists(fileName)) return Path.GetFullPath(fileName);
            var beside = database?.Filename?.Length > 0 ? Path.Combine(Path.GetDirectoryName(database.Filename), Path.GetFileName(fileName)) : null;
            if (beside != null && File.Exists(beside)) return beside;
            throw new Runtime.Exception(ErrorStatus.FilerError, $"File not found: {fileName}");
        }
    }

    public enum ApplicationLoadReasons { OnProxyDetection = 1, OnAutoCADStartup = 2, OnCommandInvocation = 4, OnLoadRequest = 8, LoadDisabled = 16, TransparentlyLoadable = 32, OnIdleLoad = 64 }

    public enum FindFileHint { Default = 0, FontFile, CompiledShapeFile, TrueTypeFontFile, EmbeddedImageFile, XRefDrawing, PatternFile, ArxApplication, FontMapFile, UnderlayFile }

    /// <summary>A unit of work. Abort (or Dispose without Commit) takes back the objects added in it.</summary>
    public partial class Transaction : IDisposable
    {
        private readonly List<DBObject> added = new List<DBObject>();
        private bool done;

        internal Transaction(TransactionManager manager) { TransactionManager = manager; }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var obj = id.Open(mode, openErased);
            if (mode == OpenMode.ForWrite)
            {
                if (!forceOpenOnLockedLayer && obj is Entity e && e.Database != null && e.Database.IsOnLockedLayer(e))
                    throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
                obj.UpgradeOpen();
            }
            return obj;
        }

        /// <summary>Records a new object (already given to its owner) as part of this transaction.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) added.Add(obj);
            else obj.Database?.Remove(obj);
        }

        internal void Added(DBObject obj) => added.Add(obj);

        /// <summary>Ends the transaction; what it added now belongs to the one around it (if any).</summary>
        public void Commit()
        {
            done = true;
            TransactionManager.End(this);
            TransactionManager.TopTransaction?.added.AddRange(added);
        }

        /// <summary>
        /// Only objects added in the transaction are taken back. Changes to objects already in the
        /// drawing, erasures included, stay as they are. In AutoCAD, aborting undoes every change
        /// made through the transaction.
        /// </summary>
        public void Abort()
        {
            if (done) return;
            done = true;
            foreach (var obj in added) obj.Database?.Remove(obj);
            TransactionManager.End(this);
        }

        public void Dispose() => Abort();
    }

    public partial class TransactionManager
    {
        private readonly Stack<Transaction> open = new Stack<Transaction>();

        internal TransactionManager(Database database) { Database = database; }

        public Database Database { get; }
        public Transaction TopTransaction => open.Count == 0 ? null : open.Peek();

        public Transaction StartTransaction()
        {
            var t = new Transaction(this);
            open.Push(t);
            return t;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode, openErased);

        internal void End(Transaction t)
        {
            if (open.Contains(t)) while (open.Pop() != t) { }
        }

        /// <summary>
        /// Does nothing here. In AutoCAD it queues the changed entities' graphics to be flushed to
        /// the screen.
        /// </summary>
        public void QueueForGraphicsFlush() { }
        public void EnableGraphicsFlush(bool doEnable) { }
    }

    public partial class Database
    {
        [ThreadStatic] internal static Database Reading;

        private long nextHandle = 1;

        [JsonIgnore] internal Dictionary<long, DBObject> Objects { get; private set; } = new Dictionary<long, DBObject>();
        [JsonIgnore] public TransactionManager TransactionManager => transactionManager ?? (transactionManager = new TransactionManager(this));
        private TransactionManager transactionManager;

        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public ObjectId LayoutDictionaryId { get; private set; }
        public ObjectId TableStyleDictionaryId { get; private set; }
        public ObjectId Clayer { get; set; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Tablestyle { get; set; }
        public ObjectId CurrentSpaceId { get; set; }
        public int Aunits { get; set; }
        public int Auprec { get; set; }
        public System.Drawing.Bitmap ThumbnailBitmap { get; set; }

        /// <summary>Extents of model space, from its entities (a drawing with none has none).</summary>
        public Point3d Extmin => ModelSpaceExtents()?.MinPoint ?? new Point3d(1e20, 1e20, 1e20);
        public Point3d Extmax => ModelSpaceExtents()?.MaxPoint ?? new Point3d(-1e20, -1e20, -1e20);

        /// <summary>
        /// Here Extmin and Extmax are worked out from model space each time they are read. In
        /// AutoCAD they are header values saved with the drawing and brought up to date only when
        /// the extents are updated, for example by Database.UpdateExt, so there they can lag behind
        /// the entities.
        /// </summary>
        private Extents3d? ModelSpaceExtents()
        {
            Extents3d? ext = null;
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(this).Open(OpenMode.ForRead);
            foreach (ObjectId id in ms)
            {
                if (!(Objects[id.HandleValue] is Entity e)) continue;
                try
                {
                    var x = e.GeometricExtents;
                    if (ext == null) ext = x; else { var a = ext.Value; a.AddExtents(x); ext = a; }
                }
                catch (Runtime.Exception) { }
            }
            return ext;
        }

        /// <summary>The object with this handle in the drawing; an unknown handle is an error.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
            => Objects.TryGetValue(objHandle.Value, out var obj) ? obj.ObjectId : throw new Runtime.Exception(ErrorStatus.KeyNotFound);

        /// <summary>Gives a new object its handle in this drawing and its owner.</summary>
        internal ObjectId Add(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            obj.Database = this;
            obj.HandleValue = nextHandle++;
            obj.OwnerId = ownerId;
            Objects[obj.HandleValue] = obj;
            TransactionManager.TopTransaction?.Added(obj);
            obj.AddedToDatabase();
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj)
        {
            Objects.Remove(obj.HandleValue);
            if (Objects.TryGetValue(obj.OwnerId.HandleValue, out var owner)) owner.RemoveOwned(obj.ObjectId);
            obj.Database = null;
        }

        /// <summary>Adds an object to the named objects dictionary or another dictionary.</summary>
        public ObjectId AddDBObject(DBObject obj) => Add(obj, ObjectId.Null);

        internal BlockTable GetBlockTable() => (BlockTable)Objects[BlockTableId.HandleValue];
        internal IEnumerable<string> RegAppNames => ((RegAppTable)Objects[RegAppTableId.HandleValue]).Names;

        internal bool IsOnLockedLayer(Entity e)
        {
            var layers = (LayerTable)Objects[LayerTableId.HandleValue];
            return layers.Has(e.Layer) && ((LayerTableRecord)layers[e.Layer].Open(OpenMode.ForRead)).IsLocked;
        }

        /// <summary>A new drawing: the symbol tables with layer "0", text style "Standard", the ACAD
        /// application, model and paper space, the dictionaries.</summary>
        partial void BuildDefault(bool buildDefaultDrawing)
        {
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            LayoutDictionaryId = AddNamed("ACAD_LAYOUT", new DBDictionary());
            TableStyleDictionaryId = AddNamed("ACAD_TABLESTYLE", new DBDictionary());
            BlockTableId = Add(new BlockTable(), ObjectId.Null);
            LayerTableId = Add(new LayerTable(), ObjectId.Null);
            TextStyleTableId = Add(new TextStyleTable(), ObjectId.Null);
            LinetypeTableId = Add(new LinetypeTable(), ObjectId.Null);
            RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
            var blocks = GetBlockTable();
            var model = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            CurrentSpaceId = blocks.Add(model);
            var paper = new BlockTableRecord { Name = BlockTableRecord.PaperSpace };
            blocks.Add(paper);
            var layouts = (DBDictionary)Objects[LayoutDictionaryId.HandleValue];
            model.LayoutId = layouts.SetAt("Model", new Layout { LayoutName = "Model", BlockTableRecordId = model.ObjectId, TabOrder = 0 });
            paper.LayoutId = layouts.SetAt("Layout1", new Layout { LayoutName = "Layout1", BlockTableRecordId = paper.ObjectId, TabOrder = 1 });
            Clayer = ((LayerTable)Objects[LayerTableId.HandleValue]).Add(new LayerTableRecord { Name = "0" });
            Textstyle = ((TextStyleTable)Objects[TextStyleTableId.HandleValue]).Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt", XScale = 1 });
            var linetypes = (LinetypeTable)Objects[LinetypeTableId.HandleValue];
            foreach (var name in new[] { "ByBlock", "ByLayer", "Continuous" }) linetypes.Add(new LinetypeTableRecord { Name = name });
            ((RegAppTable)Objects[RegAppTableId.HandleValue]).Add(new RegAppTableRecord { Name = "ACAD" });
            BuildCivil();
        }

        private ObjectId AddNamed(string key, DBObject obj) => ((DBDictionary)Objects[NamedObjectsDictionaryId.HandleValue]).SetAt(key, obj);

        partial void BuildCivil();

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            ContractResolver = new DrawingContractResolver(),
            Converters = { new ColorJsonConverter(), new TypedValueJsonConverter(), new ObjectIdJsonConverter() },
        };

        /// <summary>Saves what the drawing holds: its objects by handle and its own settings.</summary>
        partial void SaveTo(string fileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(new DrawingFile { Database = this, Objects = Objects.Values.ToList() }, JsonSettings));
        }

        partial void LoadFrom(string fileName)
        {
            var previous = Reading;
            Reading = this;
            try
            {
                var file = new DrawingFile { Database = this };
                JsonConvert.PopulateObject(File.ReadAllText(fileName), file, JsonSettings);
                Objects = new Dictionary<long, DBObject>();
                foreach (var obj in file.Objects)
                {
                    obj.Database = this;
                    Objects[obj.HandleValue] = obj;
                }
                nextHandle = Objects.Keys.DefaultIfEmpty(0).Max() + 1;
                foreach (var obj in file.Objects) obj.Loaded();
            }
            finally { Reading = previous; }
        }

        private sealed class DrawingFile
        {
            public Database Database { get; set; }
            public List<DBObject> Objects { get; set; }
        }
    }

    /// <summary>A colour as text: its index ("1"), "r,g,b", "BOOK$NAME", or "ByLayer" / "ByBlock".</summary>
    internal sealed class ColorJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Colors.Color);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var c = (Colors.Color)value;
            writer.WriteValue(c.BookName != null ? $"{c.BookName}${c.ColorName}" : c.ColorMethod == Colors.ColorMethod.ByColor ? $"{c.Red},{c.Green},{c.Blue}"
                : c.ColorMethod == Colors.ColorMethod.ByAci ? c.ColorIndex.ToString() : c.ColorMethod.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = (string)reader.Value;
            if (text == null) return null;
            var book = text.Split('$');
            var rgb = text.Split(',');
            return book.Length == 2 ? Colors.Color.FromNames(book[1], book[0])
                : rgb.Length == 3 ? Colors.Color.FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]))
                : short.TryParse(text, out var index) ? Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, index)
                : Colors.Color.FromColorIndex((Colors.ColorMethod)Enum.Parse(typeof(Colors.ColorMethod), text), 0);
        }
    }

    /// <summary>A typed value as [code, value]; the value is read back as the type its code calls for.</summary>
    internal sealed class TypedValueJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TypedValue);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (TypedValue)value;
            writer.WriteStartArray();
            writer.WriteValue(v.TypeCode);
            serializer.Serialize(writer, v.Value);
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var a = Newtonsoft.Json.Linq.JArray.Load(reader);
            int code = (int)a[0];
            var t = a[1];
            if (t.Type == Newtonsoft.Json.Linq.JTokenType.Null) return new TypedValue(code);
            Type type = code >= 10 && code <= 18 || code >= 1010 && code <= 1013 || code == 5002 || code == 5009 ? typeof(Point3d)
                : code >= 38 && code <= 59 || code >= 1040 && code <= 1042 || code == 5001 || code == 5004 ? typeof(double)
                : code >= 60 && code <= 79 || code == 1070 || code == 5003 ? typeof(short)
                : code >= 90 && code <= 99 || code == 1071 || code == 5010 ? typeof(int)
                : typeof(string);
            return new TypedValue(code, t.ToObject(type, serializer));
        }
    }

    /// <summary>Writes what can be set back (public or private setters, [JsonProperty] members); nothing computed.</summary>
    internal sealed class DrawingContractResolver : DefaultContractResolver
    {
        /// <summary>Objects of the drawing that can be enumerated (tables, blocks) are still written as objects.</summary>
        protected override JsonContract CreateContract(Type objectType)
            => objectType.Assembly == typeof(DBObject).Assembly && typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType) && !objectType.IsArray && !objectType.IsGenericType && !IsList(objectType)
                ? CreateObjectContract(objectType) : base.CreateContract(objectType);

        private static bool IsList(Type t) => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(List<>);

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            bool marked = member.GetCustomAttribute<JsonPropertyAttribute>() != null;
            if (member is PropertyInfo p && (p.GetSetMethod(true) != null || marked))
            {
                property.Writable = true;
                property.Readable = true;
                if (p.PropertyType == typeof(System.Drawing.Bitmap)) property.Ignored = true;
            }
            else if (!(member is FieldInfo) || !marked) property.Ignored = true;
            if (member.GetCustomAttribute<JsonIgnoreAttribute>() != null) property.Ignored = true;
            return property;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var seen = new HashSet<string>();
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                members.AddRange(t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && (p.GetGetMethod() != null || m.GetCustomAttribute<JsonPropertyAttribute>() != null))
                        || (m is FieldInfo && m.GetCustomAttribute<JsonPropertyAttribute>() != null))
                    .Where(m => seen.Add(m.Name)));
            return members;
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public partial class RXObject : IDisposable
    {
        public static RXClass GetClass(Type type) => RXClass.GetClass(type);
        public bool IsDisposed { get; private set; }
        public virtual void Dispose() { IsDisposed = true; }
    }

    /// <summary>A class of the object model: its name (AcDb…/AeccDb…) and its DXF name.</summary>
    public partial class RXClass
    {
        /// <summary>
        /// Types not listed here fall back to their upper-cased .NET name, which for some types
        /// differs from AutoCAD's DXF name. BlockTableRecord gives BLOCKTABLERECORD and
        /// LayerTableRecord gives LAYERTABLERECORD, where AutoCAD gives BLOCK_RECORD and LAYER.
        /// </summary>
        private static readonly Dictionary<Type, string> DxfNames = new Dictionary<Type, string>
        {
            [typeof(DatabaseServices.Polyline)] = "LWPOLYLINE", [typeof(DatabaseServices.Polyline2d)] = "POLYLINE",
            [typeof(DatabaseServices.Polyline3d)] = "POLYLINE", [typeof(DatabaseServices.DBText)] = "TEXT",
            [typeof(DatabaseServices.BlockReference)] = "INSERT", [typeof(DatabaseServices.DBPoint)] = "POINT",
            [typeof(DatabaseServices.Table)] = "ACAD_TABLE", [typeof(DatabaseServices.Face)] = "3DFACE",
            [typeof(DatabaseServices.AttributeDefinition)] = "ATTDEF", [typeof(DatabaseServices.AttributeReference)] = "ATTRIB",
            [typeof(DatabaseServices.PolylineVertex3d)] = "VERTEX", [typeof(DatabaseServices.Vertex2d)] = "VERTEX",
            [typeof(DatabaseServices.DBDictionary)] = "DICTIONARY",
        };

        private RXClass(Type type) { Type = type; }

        internal Type Type { get; }
        /// <summary>
        /// The name is always AcDb or AeccDb followed by the .NET type name, so it differs wherever
        /// the native class is named otherwise. DBText gives AcDbDBText and DBPoint gives
        /// AcDbDBPoint here, where AutoCAD gives AcDbText and AcDbPoint.
        /// </summary>
        public string Name => (Type.Namespace != null && Type.Namespace.StartsWith("Autodesk.Civil") ? "AeccDb" : "AcDb") + Type.Name;
        /// <summary>AutoCAD's DXF names; Civil objects' are AECC_ and their words (TinSurface: AECC_TIN_SURFACE).</summary>
        public string DxfName => DxfNames.TryGetValue(Type, out var n) ? n
            : Type.Namespace != null && Type.Namespace.StartsWith("Autodesk.Civil") ? "AECC_" + System.Text.RegularExpressions.Regex.Replace(Type.Name, "(?<=[a-z0-9])(?=[A-Z])", "_").ToUpperInvariant()
            : Type.Name.ToUpperInvariant();

        public static RXClass GetClass(Type type) => new RXClass(type);
        public bool IsDerivedFrom(RXClass other) => other.Type.IsAssignableFrom(Type);


        public override bool Equals(object obj) => obj is RXClass c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public static bool operator ==(RXClass a, RXClass b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(RXClass a, RXClass b) => !(a == b);
    }
}
