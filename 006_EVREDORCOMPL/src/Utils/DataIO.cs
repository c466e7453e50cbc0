/*
 * Serializes objects to JSON files and reads them back with Json.NET. Before opening a file, it
 * creates the file's directory if that directory is missing. The two static folder fields give the
 * assembly directory and an EVREDOR.COM subfolder under it.
 */
using System.IO;
using Newtonsoft.Json;
using System.Windows;

namespace EVREDOR.COM.PL.Utils
{
    public static class DataIO
    {
        public static string WorkingFolder = Path.Combine(PathHelper.AssemblyDirectory, "EVREDOR.COM");
        public static string AssemblyFolder = PathHelper.AssemblyDirectory;

        #region Write
        /// <summary>
        /// File.CreateText overwrites any existing file, and the runtime object is written as
        /// indented JSON.
        /// </summary>
        public static void Write<T>(object obj, string path)
        {
            CheckFolder(path);
            using (StreamWriter file = File.CreateText(path))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Formatting.Indented;
                serializer.Serialize(file, obj);
            }
        }
        #endregion Write

        #region Read
        public static T Read<T>(string path)
        {
            object ret = null;
            CheckFolder(path);
            // CheckFolder only creates the folder, so a missing file still makes OpenText throw
            // FileNotFoundException.
            using (StreamReader file = File.OpenText(path))
            {
                JsonSerializer serializer = new JsonSerializer();
                ret = (T)serializer.Deserialize(file, typeof(T));
            }
            return (T)ret;
        }
        #endregion Read

        private static void CheckFolder(string path)
        {
            FileInfo fi1 = new FileInfo(path);
            DirectoryInfo di1 = fi1.Directory;
            if (!di1.Exists)
                di1.Create();
        }

    }
}
