// Stand-in for Autodesk.AutoCAD.ApplicationServices: not the real API. Documents live in memory;
// stubs/AcadHost opens them and raises the events AutoCAD raises.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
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
        public Document Add(string templateFileName) => Open(templateFileName, true);

        /// <summary>Opens a drawing file, makes it active and raises DocumentCreated, then EndDwgOpen.</summary>
        public Document Open(string fileName) => Open(fileName, false);

        private Document Open(string fileName, bool isNew)
        {
            var db = new Database(isNew || string.IsNullOrEmpty(fileName), true);
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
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

        internal void RaiseEndDwgOpen() => EndDwgOpen?.Invoke(this, new DrawingOpenEventArgs(Name));

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
        }

        public DocumentLock LockDocument() => new DocumentLock();
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
