/*
 * Resolves file and folder paths for the plug-in: the assembly's own folder, an App_Data folder
 * beside it with a Templates subfolder, a default file in the user's Documents folder, and the
 * active drawing's file name. The App_Data getters create their folders on demand, so callers
 * receive a path that exists. The other helpers test for, delete and copy files and directories.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.IO;
using System.Reflection;

namespace SyroVel.Utils;

public static class PathUtils
{
    private const string AppDataFolder = "App_Data";
    private const string TemplatesFolder = "Templates";
    private const string FileNameTamplate = "my_drawing";

    public static string AssemblyDirectory
    {
        get
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            // UriBuilder turns the location into a URI path, and unescaping turns sequences such
            // as %20 back into characters before the directory is taken.
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
    }

    public static string DefaultFilePath(string extension)
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            FileNameTamplate + extension);
    }

    public static string GetCurrentPathDwgFile()
    {
        return Application.DocumentManager.MdiActiveDocument.Database.Filename;
    }

    public static bool IsFileExistOnPath(string path)
    {
        // If the file doesn't exist, return false.
        return new FileInfo(path).Exists;
    }

    public static string GetAppDataFolder()
    {
        string myAppDataPath = Path.Combine(AssemblyDirectory, AppDataFolder);
        // This runs on every access, and because it creates the folder only when it is missing,
        // repeated calls do no harm.
        CreateDirIfNotExist(myAppDataPath);
        return myAppDataPath;
    }

    public static string GetAppDataTemplatesFolder()
    {
        string myAppDataPath = Path.Combine(AssemblyDirectory, AppDataFolder, TemplatesFolder);
        CreateDirIfNotExist(myAppDataPath);
        return myAppDataPath;
    }

    public static string GetFileOnAppDataFolder(string fileName)
    {
        return Path.Combine(GetAppDataFolder(), fileName);
    }

    public static void RemoveFile(string path)
    {
        // FileInfo.Delete does nothing when the file is absent.
        new FileInfo(path).Delete(); ;
    }


    public static bool IsFileExist(this string fullName)
    {
        FileInfo fileInfo = new(fullName);
        if (fileInfo.Exists) { return true; }

        return false;
    }

    public static DirectoryInfo CreateDirIfNotExist(string filePath)
    {
        DirectoryInfo dirInfo = new DirectoryInfo(filePath);
        if (!dirInfo.Exists)
        {
            dirInfo.Create();
        }

        return dirInfo;
    }

    public static string GetDirPathByFilePath(string filePath)
    {
        FileInfo fireInfo = new FileInfo(filePath);
        DirectoryInfo dirInfo = new DirectoryInfo(fireInfo.DirectoryName);
        return dirInfo.FullName;
    }

    public static void CopyDirectory(string sourceDirectory, string destinationDirectory)
    {
        DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
        DirectoryInfo diTarget = new DirectoryInfo(destinationDirectory);

        if (!diTarget.Exists)
        {
            diTarget.Create();
        }

        foreach (FileInfo fi in diSource.GetFiles())
        {
            string pathFile = Path.Combine(destinationDirectory, fi.Name);
            // Files that already exist at the target are overwritten.
            fi.CopyTo(pathFile, true);
        }

        foreach (DirectoryInfo diSourceSubDir in diSource.GetDirectories())
        {
            string pathDirectory = Path.Combine(destinationDirectory, diSourceSubDir.Name);
            // Recursion copies each subdirectory tree, and at every level the files are copied
            // before the subfolders.
            CopyDirectory(diSourceSubDir.FullName, pathDirectory);
        }
    }
}
