using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SyroVel.Core.Results;
using SyroVel.Utils;

namespace SyroVel.Services
{
    /// <summary>Settings and data kept as indented JSON files; help files beside the assembly.</summary>
    public class DataIOService : IDataIOService
    {
        private const string HelpFolder = "Help";

        /// <summary>Versions are kept as text ("2024.1.1"), so they read back.</summary>
        private static readonly JsonConverter[] Converters = { new VersionConverter() };

        private static readonly JsonSerializerSettings Typed = new() { TypeNameHandling = TypeNameHandling.Objects, Converters = Converters };

        public void Write<T>(object obj, string path)
        {
            PathUtils.CreateDirIfNotExist(PathUtils.GetDirPathByFilePath(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(obj, Formatting.Indented, Converters));
        }

        public void Write(object obj, string path) => Write<object>(obj, path);

        /// <summary>A missing file throws; an empty one gives default(T).</summary>
        public T Read<T>(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Converters)!;

        public void WriteAll<T>(T obj, string path) => Write<T>(obj!, path);

        public void ExportJson(Settings settings, string path) => Write<Settings>(settings, path);

        public AppSettings ReadSettingsFile(string path) => Read<AppSettings>(path);

        public string GetHelpCmdRtfFile(string name) => Path.Combine(PathUtils.AssemblyDirectory, HelpFolder, name);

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
    }
}
