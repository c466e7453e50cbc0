using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using System;
using System.IO;
using System.Reflection;

using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Clase que implementa un comando para calcular el cambio de elevación
    /// </summary>
    public class AddDeltaElevCMD : IC3DCMD
    {
        private readonly ILogService log = App.GetService<ILogService>();
        private readonly ILicService lic = App.GetService<ILicService>();
        // Instancia del documento actual
        private readonly Document doc;

        // Propiedad para obtener el directorio del ensamblado actual
        public string AssemblyDirectory
        {
            get
            {
                // Construye un UriBuilder a partir de la ubicación del ensamblado actual
                UriBuilder uri = new(Assembly.GetExecutingAssembly().Location);
                // Uri.Path is percent-escaped, so it is unescaped before the directory is taken;
                // for example, %20 becomes a space.
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        // Propiedad versión
        public Version Version { get; set; } = new(2024, 1, 1);

        // Mensajes de salida
        private const string MSJ_INIT = "LorriTo Civil3DIL Add Delta Elev, version: {0}";
        private const string CMD_NAME = "ELLERIA_AddDeltaElev";
        private const string CMD_CHANGE_ELEVATION = "(if (and (findfile \"c3d.mnl\") (null c:PLCHANGEELEVATION)) (progn (princ \"Initializing... \")(load\"polycontours\")))(prin1) PLCHANGEELEVATION";
        private const string MSJ_ERROR = "Failed to operate the command.";
        private const string MSJ_START = "start of command: ";
        private const string MSJ_END = "End of command: ";

        // Constructor del comando
        public AddDeltaElevCMD()
        {
            // Obtiene el documento actualmente activo
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        #region Commandos

        /// <summary>
        /// Metodo para calcular el cambio de elevación
        /// </summary>
        [CommandMethod("ELLERIA_AddDeltaElev")]
        public void Execute()
        {
            // https://forums.autodesk.com/t5/inventor-customization/api-call-programatically-to-autocad-polycontour-linework-and/m-p/8787965
            // https://documentation.civil3d.autodesk.com/2025/en-us/SDK/Reference/ObjectARX/files/Review/PolycontourUIMacro-cs.html#

            try
            {
                // Without a valid license the command returns before logging or queuing anything.
                if (false == lic.CheckLic()) return;
                log.Inf("ELLERIA_CHANGE_ELEVATION -INIT- " + string.Format(MSJ_INIT, Version) + "\n");

                // SendStringToExecute queues the string, and it runs after this method returns.
                // The END entry is therefore written before PLCHANGEELEVATION has run, and
                // that command's errors are not caught here.
                executeCommand(CMD_CHANGE_ELEVATION);

                log.Inf("ELLERIA_CHANGE_ELEVATION -END- " + string.Format(MSJ_INIT, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                log.Err("ELLERIA_CHANGE_ELEVATION -ERR- " + ex.Message + "\n");
            }
        }

        private void executeCommand(string command)
        {
            // An empty command sends nothing. The trailing "\n" acts as Enter. The arguments
            // activate the document, skip wrapping up an inactive one and echo the string. The
            // target is the document captured when this object was built.
            if (command != "")
                doc.SendStringToExecute(command.Trim() + "\n", true, false, true);
        }
        #endregion
    }
}
