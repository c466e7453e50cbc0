using System.Reflection;
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SyroVel.Core.Results;
using SyroVel.Utils;

namespace SyroVel.Services
{
    /// <summary>Settings and data kept as indented JSON files; help files beside the assembly.</summary>
    public class DataIOService : IDataIOService
    {
        private const string HelpFolder = "Help";

        /// <summary>Versions are kept as text ("2024.1.1") and drawing ids as their handles, so they read
        /// back; members marked [XmlIgnore] are not written.</summary>
        private static readonly JsonSerializerSettings Plain = new() { Converters = { new VersionConverter(), new ObjectIdConverter() }, ContractResolver = new XmlIgnoreResolver() };

        private static readonly JsonSerializerSettings Typed = new() { TypeNameHandling = TypeNameHandling.Objects, Converters = Plain.Converters, ContractResolver = Plain.ContractResolver };

        public void Write<T>(object obj, string path)
        {
            PathUtils.CreateDirIfNotExist(PathUtils.GetDirPathByFilePath(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(obj, Formatting.Indented, Plain));
        }

        public void Write(object obj, string path) => Write<object>(obj, path);

        /// <summary>A missing file throws; an empty one gives default(T).</summary>
        public T Read<T>(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Plain)!;

        public void WriteAll<T>(T obj, string path) => Write<T>(obj!, path);

        public void ExportJson(Settings settings, string path) => Write<Settings>(settings, path);

        public AppSettings ReadSettingsFile(string path) => Read<AppSettings>(path);

        public string GetHelpCmdRtfFile(string name) => Path.Combine(PathUtils.AssemblyDirectory, HelpFolder, name);

        /// <summary>The general help file, the one the base dialog's help opens.</summary>
        public string GetHelpCmdRtfFile() => GetHelpCmdRtfFile("HelpCmd.rtf");

        public HReadFromCmdSettingFileResult ReadFromCmdSettingFile(string path, out object? settings)
        {
            settings = null;
            if (!File.Exists(path)) return HReadFromCmdSettingFileResult.ErrorFileNotFound;
            try
            {
                settings = JsonConvert.DeserializeObject(File.ReadAllText(path), Typed);
                return settings == null ? HReadFromCmdSettingFileResult.ErrorDeserialize : HReadFromCmdSettingFileResult.NoError;
            }
            catch (JsonException)
            {
                return HReadFromCmdSettingFileResult.ErrorDeserialize;
            }
        }

        /// <summary>Written with its type name, so ReadFromCmdSettingFile gives back the same type.</summary>
        public void WriteToCmdSettingFile(string path, object settings)
        {
            PathUtils.CreateDirIfNotExist(PathUtils.GetDirPathByFilePath(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented, Typed));
        }

        /// <summary>An id is kept as its handle and read back as the id of that handle in the active
        /// drawing; a handle the drawing doesn't hold gives the null id.</summary>
        private sealed class ObjectIdConverter : JsonConverter<ObjectId>
        {
            public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer) => writer.WriteValue(value.Handle.Value);

            public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                long handle = Convert.ToInt64(reader.Value);
                if (handle == 0) return ObjectId.Null;
                try { return Application.DocumentManager.MdiActiveDocument.Database.GetObjectId(false, new Handle(handle), 0); }
                catch (Autodesk.AutoCAD.Runtime.Exception) { return ObjectId.Null; }
            }
        }

        private sealed class XmlIgnoreResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= member.IsDefined(typeof(XmlIgnoreAttribute), true);
                return property;
            }
        }
    }
}
