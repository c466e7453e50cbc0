/*
 * Works out a license status by sending a LISP expression to the active AutoCAD document's command
 * line, then reading the USERS1 system variable and accepting only two fixed values. Once the
 * value has been read, USERS1 is reset to an empty string so it does not linger for later reads.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Reflection;

namespace SyroVel.Services
{
    public class LicService : ILicService
    {
        public bool CheckLic()
        {
            bool status = false;

            var adoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            var ed = adoc.Editor;

            var db = adoc.Database;

            string sendString = "(expand-installedapps) ";

            ed.Document.SendStringToExecute(sendString, false, false, false);

            // The cast expects USERS1 to hold a string. Any other value, including an empty one,
            // leaves the status false.
            string result = (string)Application.GetSystemVariable("USERS1");

            if (result == "401905" || result == "400501")
            {
                status = true;
            }
            else
            {
                status = false;
            }

            ErasePrivateData();

            return status;
        }

        private void ErasePrivateData()
        {
            var adoc = Application.DocumentManager.MdiActiveDocument;

            var ed = adoc.Editor;

            var db = adoc.Database;

            Application.SetSystemVariable("USERS1", "");
        }

        #region private methods

        /// <summary>
        /// Returns the folder of the executing assembly, with URI escape sequences in the path
        /// unescaped.
        /// </summary>
        private string DllPath()
        {
            var codeBase = Assembly.GetExecutingAssembly().Location;
            var uri      = new UriBuilder(codeBase);
            var path     = Uri.UnescapeDataString(uri.Path);
            return System.IO.Path.GetDirectoryName(path);
        }
        #endregion
    }
}
