// Stand-in for the AutoCAD symbol tables and dictionaries (Autodesk.AutoCAD.DatabaseServices): not the
// real API. A table keeps its records' ids by name (case-insensitive); a block table record keeps
// its entities' ids in drawing order; a dictionary keeps ids by key.
using System.Collections;
using Color = Autodesk.AutoCAD.Colors.Color;
using ColorMethod = Autodesk.AutoCAD.Colors.ColorMethod;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Millimeters = 4, Centimeters = 5, Meters = 6 }
    public enum AnnotativeStates { NotApplicable = 0, False = 1, True = 2 }
    public enum BlockScaling { Any = 0, Uniform = 1 }

    public abstract partial class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        [JsonProperty] private Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) => records.TryGetValue(name, out var id) && !id.IsErased;
        public bool Has(ObjectId id) => records.ContainsValue(id) && !id.IsErased;

        public ObjectId this[string name] => Has(name) ? records[name] : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, name);

        internal IEnumerable<string> Names => records.Where(r => !r.Value.IsErased).Select(r => r.Key);

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Database == null) throw new Runtime.Exception(Runtime.ErrorStatus.NoDatabase);
            if (string.IsNullOrEmpty(record.Name) || Has(record.Name)) throw new Runtime.Exception(Runtime.ErrorStatus.DuplicateRecordName, record.Name);
            var id = Database.Add(record, ObjectId);
            records[record.Name] = id;
            return id;
        }

        internal void Rename(string oldName, string newName)
        {
            if (oldName == null || !records.TryGetValue(oldName, out var id)) return;
            records.Remove(oldName);
            records[newName] = id;
        }

        internal override void RemoveOwned(ObjectId id)
        {
            foreach (var key in records.Where(r => r.Value == id).Select(r => r.Key).ToList()) records.Remove(key);
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Values.Where(id => !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        private string name;

        public string Name
        {
            get => name;
            set
            {
                if (Database != null && Database.Objects.TryGetValue(OwnerId.HandleValue, out var table)) ((SymbolTable)table).Rename(name, value);
                name = value;
            }
        }
    }

    public partial class BlockTable : SymbolTable { }
    public partial class LayerTable : SymbolTable { }
    public partial class TextStyleTable : SymbolTable { }
    public partial class LinetypeTable : SymbolTable { }
    public partial class RegAppTable : SymbolTable { }

    public partial class RegAppTableRecord : SymbolTableRecord { }
    public partial class LinetypeTableRecord : SymbolTableRecord { }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
    }

    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "";
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1;
        public bool IsShapeFile { get; set; }
    }

    /// <summary>A block definition, model space or paper space: its entities in drawing order.</summary>
    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        [JsonProperty] private List<ObjectId> entities = new List<ObjectId>();

        public Point3d Origin { get; set; }
        public UnitsValue Units { get; set; }
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.NotApplicable;
        public bool Explodable { get; set; } = true;
        public BlockScaling BlockScaling { get; set; }
        public string PathName { get; set; } = "";
        public ObjectId LayoutId { get; set; }
        public bool IsLayout => Name != null && Name.StartsWith("*", StringComparison.Ordinal) && (Name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase) || Name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase));
        public bool IsAnonymous => Name != null && Name.StartsWith("*", StringComparison.Ordinal) && !IsLayout;
        public bool IsFromExternalReference => PathName.Length > 0;

        /// <summary>Adds an entity to this block: it gets its handle in the drawing and its place at the end.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null) throw new Runtime.Exception(Runtime.ErrorStatus.NoDatabase);
            // Nothing here refuses an entity that is already in a drawing, whereas AutoCAD throws
            // with ErrorStatus.AlreadyInDb.
            var id = Database.Add(entity, ObjectId);
            entities.Add(id);
            if (entity.Layer == null) entity.Layer = ((LayerTableRecord)Database.Clayer.Open(OpenMode.ForRead)).Name;
            return id;
        }

        /// <summary>An attached drawing, read from the file the record names.</summary>
        public Database GetXrefDatabase(bool includeUnresolved)
        {
            if (!IsFromExternalReference) return null;
            // includeUnresolved is ignored, and each call reads a new Database from PathName,
            // whereas AutoCAD returns the attached drawing's database that was loaded with the
            // host drawing.
            var db = new Database(false, true);
            db.ReadDwgFile(PathName, FileShare.Read, true, "");
            return db;
        }

        internal override void RemoveOwned(ObjectId id) => entities.Remove(id);

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public partial class DBDictionary : DBObject, IEnumerable
    {
        [JsonProperty] private Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public int Count => entries.Count;
        public bool Contains(string key) => entries.ContainsKey(key);
        public ObjectId GetAt(string key) => entries.TryGetValue(key, out var id) ? id : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, key);

        public ObjectId SetAt(string key, DBObject value)
        {
            var id = value.Database == null ? Database.Add(value, ObjectId) : value.ObjectId;
            entries[key] = id;
            return id;
        }

        /// <summary>
        /// Returns nothing in this stub, whereas AutoCAD's Remove(string) returns the ObjectId of
        /// the entry it takes out.
        /// </summary>
        public void Remove(string key) => entries.Remove(key);

        internal override void RemoveOwned(ObjectId id)
        {
            foreach (var key in entries.Where(e => e.Value == id).Select(e => e.Key).ToList()) entries.Remove(key);
        }

        public IEnumerator GetEnumerator() => entries.Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList().GetEnumerator();
    }

    public partial class Layout : DBObject
    {
        public string LayoutName { get; set; }
        public ObjectId BlockTableRecordId { get; set; }
        public int TabOrder { get; set; }
    }

    /// <summary>The layouts of the working drawing; "Model" is current until another is set.</summary>
    public partial class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        private static Database Db => HostApplicationServices.WorkingDatabase;
        private static DBDictionary Layouts => (DBDictionary)Db.LayoutDictionaryId.Open(OpenMode.ForRead);

        public int LayoutCount => Layouts.Count;

        public string CurrentLayout
        {
            get
            {
                var space = (BlockTableRecord)Db.CurrentSpaceId.Open(OpenMode.ForRead);
                return ((Layout)space.LayoutId.Open(OpenMode.ForRead)).LayoutName;
            }
            set => Db.CurrentSpaceId = ((Layout)Layouts.GetAt(value).Open(OpenMode.ForRead)).BlockTableRecordId;
        }

    }
}
