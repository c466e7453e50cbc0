/*
 * Resolves a log file beside the executing assembly, creating it empty on first request so the
 * returned path names an existing file.
 */
using System;
using System.Reflection;

namespace Valtevia.Client.AutoCAD
{
    public static class Log
    {
        public static void WriteLine(string line)
        {
        }

        public static string GetLogFilePath()
        {
            string logFileName = "ValteviaAcadLog.txt";

            string fullPath = System.IO.Path.Combine(GetLogDir(), logFileName);
            var fi = new System.IO.FileInfo(fullPath);
            if (fi.Exists)
            {
                return fi.FullName;
            }
            else
            {
                // Disposing the stream from Create closes it, leaving the file unlocked.
                fi.Create().Dispose();
                return fullPath;
            }
        }

        public static string GetLogDir()
        {
            // CodeBase is a URI, so its path is unescaped, turning %20 back into spaces, before
            // taking the directory.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
