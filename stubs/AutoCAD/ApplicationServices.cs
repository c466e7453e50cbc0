// Stand-in for Autodesk.AutoCAD.ApplicationServices: not the real API. Documents live in memory;
// stubs/AcadHost opens them and raises the events AutoCAD raises.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>System variables with plain defaults. USERS1 starts empty and nothing here sets it.</summary>
        private static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["USERS1"] = "", ["USERS2"] = "", ["USERS3"] = "", ["USERS4"] = "", ["USERS5"] = "",
            ["PICKFIRST"] = (short)1, ["CMDECHO"] = (short)1, ["PEDITACCEPT"] = (short)0, ["FILEDIA"] = (short)1,
        };

        /// <summary>DWGNAME and DWGPREFIX follow the active drawing; the rest are kept here.</summary>
        public static object GetSystemVariable(string name)
        {
            var doc = DocumentManager.MdiActiveDocument;
            if (name.Equals("DWGNAME", StringComparison.OrdinalIgnoreCase)) return doc == null ? "" : Path.GetFileName(doc.Name);
            if (name.Equals("DWGPREFIX", StringComparison.OrdinalIgnoreCase))
                return doc == null || !Path.IsPathRooted(doc.Name) ? Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar : Path.GetDirectoryName(doc.Name) + Path.DirectorySeparatorChar;
            // Only the names in SystemVariables are known, so any other name throws here, while
            // AutoCAD answers for its full set of system variables.
            if (!SystemVariables.TryGetValue(name, out var value)) throw new ArgumentException("eInvalidInput", nameof(name));
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!SystemVariables.ContainsKey(name)) throw new ArgumentException("eInvalidInput", nameof(name));
            SystemVariables[name] = value is int i && SystemVariables[name] is short ? (short)i : value;
        }

        /// <summary>AutoCAD's main window; nothing is shown here, so it has no handle.</summary>
        public static Windows.Window MainWindow { get; } = new Windows.Window();

        /// <summary>The options of the application (support and tool palette paths), as the COM object gives them.</summary>
        public static object Preferences { get; } = new Interop.AcadPreferences();

        public static bool? ShowModalWindow(System.Windows.Window window) => ShowModalWindow(IntPtr.Zero, window, true);

        /// <summary>
        /// The owner and persistSizeAndPosition are ignored, so the window has no owner and nothing
        /// restores its size or position. AutoCAD parents the window to its main window and can
        /// remember where it was placed.
        /// </summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.ShowDialog();

        /// <summary>
        /// The owner and persistSizeAndPosition are ignored, unlike AutoCAD, which keeps the
        /// modeless window owned by its main window.
        /// </summary>
        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => window.Show();

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form) => form.ShowDialog();

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form form) => form.ShowDialog(owner);

        public static System.Windows.Forms.DialogResult ShowModalDialog(IntPtr owner, System.Windows.Forms.Form form) => form.ShowDialog();

        /// <summary>
        /// Writes the message to the console; AutoCAD shows it in a message box and waits for the
        /// user.
        /// </summary>
        public static void ShowAlertDialog(string message) => Console.WriteLine(message);

        /// <summary>Calls a Lisp function defined by a loaded application (the buffer's first value names it,
        /// the rest are its arguments); stubs/AcadHost sets the handler. Nothing here evaluates Lisp.</summary>
        public static Func<ResultBuffer, ResultBuffer> InvokeHandler { get; set; }

        public static ResultBuffer Invoke(ResultBuffer args)
        {
            var name = args?.AsArray().FirstOrDefault().Value as string;
            if (InvokeHandler == null || name == null) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, $"no function definition: {name}");
            return InvokeHandler(args);
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A window of AutoCAD's own (here only the main window's handle).</summary>
    public partial class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>The application's options: only the Files page.</summary>
    public partial class AcadPreferences
    {
        public AcadPreferencesFiles Files { get; } = new AcadPreferencesFiles();
    }

    public partial class AcadPreferencesFiles
    {
        public string SupportPath { get; set; } = "";
        public string ToolPalettePath { get; set; } = "";
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static Windows.Window MainWindow => Core.Application.MainWindow;
        public static object Preferences => Core.Application.Preferences;
        public static bool? ShowModalWindow(System.Windows.Window window) => Core.Application.ShowModalWindow(window);
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => Core.Application.ShowModalWindow(owner, window, persistSizeAndPosition);
        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition) => Core.Application.ShowModelessWindow(owner, window, persistSizeAndPosition);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form) => Core.Application.ShowModalDialog(form);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form form) => Core.Application.ShowModalDialog(owner, form);
        public static System.Windows.Forms.DialogResult ShowModalDialog(IntPtr owner, System.Windows.Forms.Form form) => Core.Application.ShowModalDialog(owner, form);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static ResultBuffer Invoke(ResultBuffer args) => Core.Application.Invoke(args);
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public partial class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }
        public int Count => documents.Count;
        public event DocumentCollectionEventHandler DocumentCreated;

        /// <summary>Creates a document from a template (or an empty one) and makes it active.</summary>
        public Document Add(string templateFileName) => Create(templateFileName, true);

        /// <summary>Opens a drawing file, makes it active and raises DocumentCreated, then EndDwgOpen.</summary>
        public Document Open(string fileName) => Create(fileName, false);

        /// <summary>As Open; a read-only drawing is not told apart here.</summary>
        public Document Open(string fileName, bool forReadOnly) => Create(fileName, false);

        private Document Create(string fileName, bool isNew)
        {
            var db = new Database(isNew || string.IsNullOrEmpty(fileName), true);
            if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                throw new Runtime.Exception(Runtime.ErrorStatus.FilerError, $"Cannot find the drawing or template {fileName}.");
            if (!string.IsNullOrEmpty(fileName))
                db.ReadDwgFile(fileName, FileShare.ReadWrite, true, "");
            var doc = new Document(db, isNew || string.IsNullOrEmpty(fileName) ? $"Drawing{documents.Count + 1}.dwg" : fileName);
            documents.Add(doc);
            MdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            doc.RaiseEndDwgOpen();
            return doc;
        }

        public IEnumerator<Document> GetEnumerator() => documents.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public delegate void DrawingOpenEventHandler(object sender, DrawingOpenEventArgs e);

    public class DrawingOpenEventArgs : EventArgs
    {
        public DrawingOpenEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public partial class Document
    {
        public Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public System.Collections.Hashtable UserData { get; } = new System.Collections.Hashtable();

        /// <summary>The strings sent to the command line, in order; stubs/AcadHost prints and runs them.</summary>
        public List<string> SentStrings { get; } = new List<string>();

        public event DrawingOpenEventHandler EndDwgOpen;
        public event CommandEventHandler CommandWillStart;
        public event UnknownCommandEventHandler UnknownCommand;

        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;

        /// <summary>Called by stubs/AcadHost before each command it runs, and for names it does not know.</summary>
        public void RaiseCommandWillStart(string name) => CommandWillStart?.Invoke(this, new CommandEventArgs(name));
        public void RaiseUnknownCommand(string name) => UnknownCommand?.Invoke(this, new UnknownCommandEventArgs(name));

        internal void RaiseEndDwgOpen() => EndDwgOpen?.Invoke(this, new DrawingOpenEventArgs(Name));

        /// <summary>
        /// Only records the string, and the activate, wrap-up and echo flags are ignored. AutoCAD
        /// queues the string on the document's command line and runs it once the current command
        /// ends.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
        }

        /// <summary>
        /// The returned lock does nothing, even when disposed; in AutoCAD the document stays locked
        /// for writing until the lock is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public delegate void UnknownCommandEventHandler(object sender, UnknownCommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName.ToUpperInvariant(); }
        public string GlobalCommandName { get; }
    }

    public class UnknownCommandEventArgs : EventArgs
    {
        public UnknownCommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName.ToUpperInvariant(); }
        public string GlobalCommandName { get; }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
