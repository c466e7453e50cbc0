/*
 * Finds a per-plugin text log in the assembly's folder, named from CommonLibrary.PluginName plus
 * 2026.
 */
using Valtevia.ClientCommon;

namespace Valtevia.Client.AutoCAD;

public static class Log
{
  public static void WriteLine(string line)
  {
  }
  public static string GetLogFilePath()
  {
    var fileName = $"{CommonLibrary.PluginName}2026.txt";
    var path = Path.Combine(GetLogDir(), fileName);
    var fi = new FileInfo(path);
    // An existing file returns its full path. Otherwise Create makes an empty file and its stream
    // is disposed at once, so no handle stays open.
    if (fi.Exists)
      return fi.FullName;
    
    fi.Create().Dispose();

    return path;
  }

  public static string GetLogDir()
  {
    var uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
    var dir = System.IO.Path.GetDirectoryName(System.Uri.UnescapeDataString(uri.Path));
    return dir;
  }
}
