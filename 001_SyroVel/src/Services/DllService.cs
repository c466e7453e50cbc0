using System.Reflection;
using SyroVel.Utils;

namespace SyroVel.Services
{
    /// <summary>
    /// Loads the command libraries that lie beside the plug-in, so that their commands register
    /// like the plug-in's own, and describes an assembly.
    /// </summary>
    public class DllService : IDllService
    {
        /// <summary>The folder of the command libraries, beside the plug-in.</summary>
        public const string CommandLibsFolder = "CommandLibs";

        private readonly ILogService _log = App.GetService<ILogService>();

        /// <summary>Each *.dll of the folder is loaded; a missing folder loads nothing, and a library
        /// that does not load is logged and passed over.</summary>
        public void LoadCommandLibs()
        {
            string dir = Path.Combine(PathUtils.AssemblyDirectory, CommandLibsFolder);
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (Exception ex)
                {
                    _log.Err(file + ": " + ex.Message);
                }
            }
        }

        /// <summary>Name, version and file of the assembly, a line each.</summary>
        public string GetAssemblyInformation(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            return $"Name: {name.Name}{Environment.NewLine}Version: {name.Version}{Environment.NewLine}Location: {assembly.Location}";
        }
    }
}
