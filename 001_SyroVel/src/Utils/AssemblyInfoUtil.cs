/*
 * Reads the product version from the executing assembly's file metadata and parses it into a
 * Version.
 */
using System.Diagnostics;
using System.Reflection;

namespace SyroVel.Utils
{
    public class AssemblyInfoUtil
    {
        public static Version GetCurrAssemblyVersion()
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            return  new Version(FileVersionInfo.GetVersionInfo(assemblyLocation).ProductVersion);
        }
    }
}
