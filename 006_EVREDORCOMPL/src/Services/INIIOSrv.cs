using System;
using System.IO;

namespace EVREDOR.COM.PL.Services
{
    /// <summary>
    /// Reads values from the setup INI file beside the assembly.
    /// </summary>
    public class INIIOSrv
    {
        private const string IniFileName = "setup.ini";
        private static INIIOSrv _instance;
        public static INIIOSrv Instance => _instance ??= new INIIOSrv();

        /// <summary>
        /// The value of key in [section], or an empty string when the file, section or key is missing.
        /// </summary>
        public string GetInfo(string section, string key)
        {
            string path = Path.Combine(PathHelper.AssemblyDirectory, IniFileName);
            if (!File.Exists(path)) return string.Empty;
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
