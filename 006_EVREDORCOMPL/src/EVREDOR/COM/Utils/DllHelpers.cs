/*
 * Finds the folder of the running assembly and loads a named DLL from it: AssemblyDirectory turns
 * the code base URI into a local directory path, and Load joins that path with the file name.
 */
using System;
using System.IO;
using System.Reflection;

namespace EVREDOR.COM.Utils
{
    public static class DllHelpers
    {
        public static String AssemblyDirectory
        {
            get
            {
                String codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                // Unescaping turns sequences such as %20 back into spaces.
                String path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        public static void Load(String dllName)
        {
            try
            {
                String filePath = Path.Combine(AssemblyDirectory, dllName);
                Assembly? assembly = Assembly.LoadFrom(filePath);
            }
            catch(Exception ex)
            {

            }

        }
    }
}
