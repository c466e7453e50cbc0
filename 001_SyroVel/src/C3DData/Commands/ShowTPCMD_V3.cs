/*
 * Holds experimental command-line tools. IBA awaits the editor running CIRCLE with its center at
 * 0,0 and then prints OK. TCS clears two name lists, hooks document events, and queues every
 * command read from ./cmds.txt, followed by DUMPCMDS. As each queued command runs, the event
 * handlers sort its name into started or unknown. DUMPCMDS runs last: it sorts both lists, writes
 * them to text files, unhooks the handlers and prints the counts.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyroVel.C3DData.Commands
{
    public class ShowTPCMD_V3
    {
        [CommandMethod("IBA")]
        public async void InsertBlockAsync()
        {
            Document doc =
              Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            await ed.CommandAsync("._Circle", "0,0");
            ed.WriteMessage("\nOK");
        }

        /// <summary>
        /// These lists are shared by TCS, the two event handlers and DUMPCMDS. They are created
        /// only in TestCommands, so DumpCommands expects TCS to have run first on this instance.
        /// </summary>
        List<string> commandsWillStarted;
        List<string> commandsUnknown;

        [CommandMethod("TCS")]
        public void TestCommands()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (commandsWillStarted == null) commandsWillStarted = new(); else commandsWillStarted.Clear();
            if (commandsUnknown == null) commandsUnknown = new(); else commandsUnknown.Clear();
            doc.UnknownCommand += doc_UnknownCommand;
            doc.CommandWillStart += doc_CommandWillStart;
            Editor ed2 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Only the text before the first ';' on each line is used as the command name; for
            // example, a line LINE;draws lines sends LINE.
            foreach (var cmd in File.ReadAllLines("./cmds.txt").Select(l => new
            {
                l,
                cols = l.Split(';')
            }).Select(a => new
            {
                Command = a.cols.First()
            }))
            {
                doc.SendStringToExecute($"{cmd.Command}\n", false, true, true);
            }
            // This is queued after all the test commands, so the dump runs once they have been
            // processed.
            doc.SendStringToExecute("DUMPCMDS\n", false, true, true);
        }

        private void doc_CommandWillStart(object sender, Autodesk.AutoCAD.ApplicationServices.CommandEventArgs e)
        {
            string name = e.GlobalCommandName;
            if (!commandsWillStarted.Contains(name))
            {
                // A name that starts is moved out of the unknown list, so a command first reported
                // unknown and then started counts only as started. ERASE and REDRAW are never
                // added to the started list.
                if (name != "ERASE" && name != "REDRAW")
                {
                    commandsWillStarted.Add(name);
                    if (commandsUnknown.Contains(name)) commandsUnknown.Remove(name);
                }
            }
        }

        private void doc_UnknownCommand(object sender, Autodesk.AutoCAD.ApplicationServices.UnknownCommandEventArgs e)
        {
            string name = e.GlobalCommandName;
            if (!commandsUnknown.Contains(name))
            {
                commandsUnknown.Add(name);
            }
        }

        private void WriteFile(List<string> list, string path)
        {
            // The relative path resolves against the process working directory, and any existing
            // file is overwritten.
            using (StreamWriter writer = new StreamWriter($@"./{path}.txt"))
            {
                foreach (var c in list)
                {
                    writer.WriteLine(c);
                }
                writer.Close();
            }
        }

        [CommandMethod("DUMPCMDS")]
        public void DumpCommands()
        {
            commandsWillStarted.Sort();
            commandsUnknown.Sort();
            WriteFile(commandsWillStarted, "commandsWillStarted");
            WriteFile(commandsUnknown, "commandsUnknown");
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            doc.UnknownCommand -= doc_UnknownCommand;
            doc.CommandWillStart -= doc_CommandWillStart;
            ed.WriteMessage("\nWill Started Command Count: {0}\nUnknown Command Count: {1}", commandsWillStarted.Count, commandsUnknown.Count);
        }

    }
}
