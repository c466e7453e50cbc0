/*
 * Loads each .lsp and .vlx file found in a LispFiles folder under the application data directory
 * into the active drawing, and then sends that file's "(DEFUN " forms to the command line again.
 * Execute walks the folder and queues one load expression per file through SendLoadCmd. It then
 * scans the same file line by line, uses ParenBalance to join a multi-line definition until its
 * parentheses close, and passes the text to SendCommand. Every string goes through
 * SendStringToExecute on the document captured in the constructor, so the strings are queued in
 * the order they are sent. The end of the run, or any failure, is reported to the editor and the
 * log service.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.IO;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.C3DData.Commands
{
    public class LoadAndStartLispCMD : IC3DCMD
    {
        #region Const commandVersion message
        /// <summary>
        /// Filled with Version only in the log line written at the end of a successful Execute.
        /// </summary>
        private const string COMMAND_VERSION_MESSAGE = "LorriTo Civil3DIL Junctions, version: {0}";
        #endregion
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_LoadStartLisp";
        #endregion
        #region Const resource strings
        private const string RES_OPERATION_SUCCESS = "The junctions command was successfully completed";
        private const string RES_OPERATION_ERR = "Failed to operate the Load And Start Lisp command.";
        #endregion
        #region Const message strings
        private const string MSG_END_OF_COMMAND = "End of command: ";
        #endregion
        #region Const variable strings
        private const string VAR_LISP_FILES_DIR = "LispFiles";
        private const string VAR_LSP_FILE_EXT = ".lsp";
        private const string VAR_VLX_FILE_EXT = ".vlx";
        /// <summary>
        /// Matched with StartsWith, which is case-sensitive, at the very start of a line, so an
        /// indented or lower-case "(defun " line is not collected.
        /// </summary>
        private const string VAR_COMMAND_DEFINITION = "(DEFUN ";

        #endregion
        #region Readonly stuffs
        private readonly Services.ILogService logger = App.GetService<Services.ILogService>();
        private readonly Services.IDialogService dialog = App.GetService<Services.IDialogService>();
        #endregion
        #region Variables
        private readonly Document acadDoc;
        private Version version = new Version(2024, 1, 1);
        /// <summary>
        /// Resolved from the active document when the instance is created, like acadDoc.
        /// </summary>
        private readonly Autodesk.AutoCAD.EditorInput.Editor acEd = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        private string DialogCaption;
        #endregion
        #region Properties
        /// <summary>
        /// Gets the path of the executing assembly, runs it through UriBuilder and unescapes it so
        /// that escaped characters such as %20 become plain text, and then returns its folder.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                var codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public Version Version
        {
            get
            {
                return version;
            }

            set
            {
                version = value;
            }
        }
        #endregion
        #region Constructors
        public LoadAndStartLispCMD()
        {
            // Captured once, so all queued strings go to this document even if another drawing
            // becomes active later.
            acadDoc = Application.DocumentManager.MdiActiveDocument;
            DialogCaption = SD.APP_NAME + " LoadAndStartLisp";
        }
        #endregion
        #region Autocad commands
        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_LoadStartLisp")]
        public void Execute()
        {
            try
            {
                // If the folder does not exist, Execute returns with no editor message and no log
                // entry.
                var lispDirPath = Path.Combine(Utils.AppPath.AppDataC3DILDir, VAR_LISP_FILES_DIR);
                if (!Directory.Exists(lispDirPath))
                {
                    return;
                }
                // Lists only files directly in the folder, not in subfolders.
                var files = Directory.GetFiles(lispDirPath);

                // Collects the lines of one definition and is cleared after each send, so one
                // definition never carries text from the one before it.
                string commSender = string.Empty;
                foreach (var filePath in files)
                {
                    // The extension test ignores case, so "TOOLS.LSP" and "x.Vlx" both pass; any
                    // other file is skipped without being loaded or read.
                    if (!filePath.EndsWith(VAR_LSP_FILE_EXT, StringComparison.OrdinalIgnoreCase) && !filePath.EndsWith(VAR_VLX_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // SendLoadCmd returns false only when building or queuing the load string
                    // throws; such a file is then not scanned for definitions.
                    if (!SendLoadCmd(filePath))
                    {
                        continue;
                    }

                    // Reads the file as UTF-8, but a byte-order mark, if present, can switch the
                    // encoding.
                    StreamReader fileReader = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read), System.Text.Encoding.UTF8, true);

                    string line = fileReader.ReadLine();

                    while (line != null)
                    {
                        if (line.StartsWith(VAR_COMMAND_DEFINITION))
                        {
                            int depth = 0;
                            // Lines are joined with no separator, so the definition is sent as one
                            // line. Example: "(DEFUN C:A ()" gives +1 and "(princ))" gives -1, so
                            // depth reaches 0 and the loop sends "(DEFUN C:A ()(princ))".
                            do
                            {
                                commSender += line;
                                // Every parenthesis counts, including any inside strings or
                                // comments.
                                depth += ParenBalance(line);
                                line = fileReader.ReadLine();
                            }while (depth > 0 && line!= null);
                            
                            // A closing parenthesis is added only when end of file is reached
                            // before the definition is balanced.
                            if (depth > 0)
                            {
                                commSender += ")";
                            }

                            SendCommand(commSender);
                            commSender = string.Empty;
                            // Skips the ReadLine at the bottom because line already holds the
                            // first line after the definition, which may start another definition.
                            continue;
                        }
                        line = fileReader.ReadLine();
                    }
                }
                // Written once after all files; an empty folder still reaches here.
                acEd.WriteMessage(MSG_END_OF_COMMAND + COMMAND_LINE_NAME);

                logger.Inf("End of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            }
            catch (Exception ex)
            {
                // Any exception, such as an IO error while reading, stops the remaining files;
                // strings that were already queued are not withdrawn.
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
                dialog.ShowErr(DialogCaption, RES_OPERATION_ERR);

                acEd.WriteMessage(MSG_END_OF_COMMAND + COMMAND_LINE_NAME);
            }
        }
        #endregion
        #region Additional functions
        private bool SendLoadCmd(string path)
        {
            try
            {
                var fileName = Path.GetFileNameWithoutExtension(path);
                // Example: for a file named a.lsp this builds (load "a" (strcat "<path>" ) ),
                // where each SD.BKS in the full path has been replaced with "/".
                var loadCmd = "(load \"" + fileName + "\" (strcat \"" + path.Replace(SD.BKS, "/") + "\" ) ) ";

                // The flags set activate to true and wrapUpInactiveDoc and echoCommand to false,
                // so the string is queued without being echoed.
                acadDoc.SendStringToExecute(loadCmd, true, false, false);
                return true;
            }
            catch (Exception ex)
            {
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
            }
            return false;
        }

        /// <summary>
        /// Returns the count of '(' minus the count of ')'. For example, "(a (b)" gives 1 and "))"
        /// gives -2.
        /// </summary>
        private static int ParenBalance(string text)
        {
            int balance = 0;
            foreach (char c in text)
            {
                if (c == '(')
                {
                    balance++;
                }
                else if (c == ')')
                {
                    balance--;
                }
            }
            return balance;
        }

        private void SendCommand(string command)
        {
            // An empty string queues nothing.
            if (command == "")
            {
                return;
            }
            // Leading and trailing whitespace is removed before SD.NL is appended.
            acadDoc.SendStringToExecute(command.Trim() + SD.NL, true, false, false);
        }
        #endregion
    }
}
