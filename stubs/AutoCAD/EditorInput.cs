// Stand-in for Autodesk.AutoCAD.EditorInput: not the real API. Messages go to standard output;
// prompts take their answers from the Answers queue that stubs/AcadHost fills from standard input.
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public partial class Editor
    {
        internal Editor(Document document) { Document = document; }

        public Document Document { get; }

        /// <summary>Prompt answers, one a line, taken in order; none left means the user cancelled.</summary>
        public static Queue<string> Answers { get; } = new Queue<string>();

        private ObjectId[] implied = new ObjectId[0];
        private ViewTableRecord view = new ViewTableRecord();

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>Writes the prompt and takes the next answer; null when none is left (Cancel).</summary>
        private string Ask(string message)
        {
            WriteMessage(message ?? "");
            if (Answers.Count == 0) { WriteMessage("*Cancel*\n"); return null; }
            var answer = Answers.Dequeue();
            WriteMessage(answer + "\n");
            return answer;
        }

        private static bool Keyword(PromptOptions options, string answer, out PromptResult result)
        {
            var k = options.Keywords.Count > 0 ? options.Keywords.Match(answer.Trim()) : null;
            result = k == null ? null : new PromptResult(PromptStatus.Keyword, k.GlobalName);
            return k != null;
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        public PromptResult GetString(PromptStringOptions options)
        {
            var a = Ask(options.Message);
            if (a == null) return new PromptResult(PromptStatus.Cancel, "");
            if (!options.AllowSpaces) a = a.Split(' ')[0];
            if (a.Length == 0 && options.UseDefaultValue) a = options.DefaultValue;
            return new PromptResult(PromptStatus.OK, a);
        }

        public PromptResult GetKeywords(string message, params string[] globalKeywords)
        {
            var options = new PromptKeywordOptions(message);
            foreach (var k in globalKeywords) options.Keywords.Add(k);
            return GetKeywords(options);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                var a = Ask(options.Message + (options.AppendKeywordsToMessage ? $" [{options.Keywords}]" : "") + (options.Keywords.Default != null ? $" <{options.Keywords.Default}>" : "") + ": ");
                if (a == null) return new PromptResult(PromptStatus.Cancel, "");
                a = a.Trim();
                if (a.Length == 0)
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Match(options.Keywords.Default)?.GlobalName ?? options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                var k = options.Keywords.Match(a);
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, a);
                WriteMessage("Invalid option keyword.\n");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                var a = Ask(options.Message + (options.UseDefaultValue ? $" <{options.DefaultValue.ToString(CultureInfo.InvariantCulture)}>" : "") + ": ");
                if (a == null) return new PromptDoubleResult(PromptStatus.Cancel, "", 0);
                a = a.Trim();
                if (a.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK, "", options.DefaultValue);
                    if (options.AllowNone) return new PromptDoubleResult(PromptStatus.None, "", 0);
                    continue;
                }
                if (Keyword(options, a, out var kw)) return new PromptDoubleResult(PromptStatus.Keyword, kw.StringResult, 0);
                if (!double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) { WriteMessage("Requires numeric value.\n"); continue; }
                if (d == 0 && !options.AllowZero) { WriteMessage("Value must be nonzero.\n"); continue; }
                if (d < 0 && !options.AllowNegative) { WriteMessage("Value must be positive.\n"); continue; }
                return new PromptDoubleResult(PromptStatus.OK, a, d);
            }
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                var a = Ask(options.Message + (options.UseDefaultValue ? $" <{options.DefaultValue}>" : "") + ": ");
                if (a == null) return new PromptIntegerResult(PromptStatus.Cancel, "", 0);
                a = a.Trim();
                if (a.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, "", options.DefaultValue);
                    if (options.AllowNone) return new PromptIntegerResult(PromptStatus.None, "", 0);
                    continue;
                }
                if (Keyword(options, a, out var kw)) return new PromptIntegerResult(PromptStatus.Keyword, kw.StringResult, 0);
                if (!int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) { WriteMessage("Requires an integer value.\n"); continue; }
                if (n < options.LowerLimit || n > options.UpperLimit) { WriteMessage($"Value must be between {options.LowerLimit} and {options.UpperLimit}.\n"); continue; }
                if (n == 0 && !options.AllowZero) { WriteMessage("Value must be nonzero.\n"); continue; }
                if (n < 0 && !options.AllowNegative) { WriteMessage("Value must be positive.\n"); continue; }
                return new PromptIntegerResult(PromptStatus.OK, a, n);
            }
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                var a = Ask(options.Message);
                if (a == null) return new PromptPointResult(PromptStatus.Cancel, "", Point3d.Origin);
                a = a.Trim();
                if (a.Length == 0)
                {
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None, "", Point3d.Origin);
                    continue;
                }
                if (Keyword(options, a, out var kw)) return new PromptPointResult(PromptStatus.Keyword, kw.StringResult, Point3d.Origin);
                if (TryPoint(a, out var p)) return new PromptPointResult(PromptStatus.OK, "", p);
                WriteMessage("Invalid point.\n");
            }
        }

        /// <summary>
        /// Only absolute x,y or x,y,z input with comma separators is accepted, parsed in the
        /// invariant culture. AutoCAD point prompts also take relative @ and polar input, which
        /// count as an invalid point here.
        /// </summary>
        internal static bool TryPoint(string text, out Point3d point)
        {
            var parts = text.Split(',');
            var xyz = new double[3];
            point = Point3d.Origin;
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i])) return false;
            point = new Point3d(xyz);
            return true;
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                var a = Ask(options.Message);
                if (a == null) return new PromptEntityResult(PromptStatus.Cancel, "", ObjectId.Null, Point3d.Origin);
                a = a.Trim();
                if (a.Length == 0)
                {
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin);
                    continue;
                }
                if (Keyword(options, a, out var kw)) return new PromptEntityResult(PromptStatus.Keyword, kw.StringResult, ObjectId.Null, Point3d.Origin);
                var e = FindEntity(a);
                if (e == null) { WriteMessage("*Invalid selection*\n"); continue; }
                if (!options.Allows(e)) { WriteMessage(options.RejectMessage + "\n"); continue; }
                // The returned pick point is the entity's first outline point, or the origin when
                // the outline is empty. In AutoCAD it is the point where the user clicked.
                var picked = e.Outline().Count > 0 ? e.Outline()[0] : Point3d.Origin;
                return new PromptEntityResult(PromptStatus.OK, "", e.ObjectId, picked);
            }
        }

        /// <summary>The live entity with this handle (hex) in the document's drawing.</summary>
        private Entity FindEntity(string handle)
        {
            if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h)) return null;
            return Document.Database.Objects.TryGetValue(h, out var obj) && obj is Entity e && !e.IsErased ? e : null;
        }

        private IEnumerable<Entity> CurrentSpace()
        {
            var space = (BlockTableRecord)Document.Database.CurrentSpaceId.Open(OpenMode.ForRead);
            foreach (ObjectId id in space) if (id.Open(OpenMode.ForRead) is Entity e) yield return e;
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            var a = Ask(options.MessageForAdding);
            if (a == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            var chosen = new List<Entity>();
            foreach (var word in a.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Equals("all", StringComparison.OrdinalIgnoreCase)) chosen.AddRange(CurrentSpace());
                else if (FindEntity(word) is Entity e) chosen.Add(e);
                else WriteMessage($"*Invalid selection*: {word}\n");
            }
            var ids = chosen.Where(e => filter == null || filter.Matches(e))
                .Where(e => !options.RejectObjectsOnLockedLayers || !Document.Database.IsOnLockedLayer(e))
                .Select(e => e.ObjectId);
            if (!options.AllowDuplicates) ids = ids.Distinct();
            var list = ids.ToList();
            if (options.SingleOnly && list.Count > 1) list = list.Take(1).ToList();
            return list.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(list.ToArray()));
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);

        /// <summary>Every entity of the drawing's model and paper space that passes the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var db = Document.Database;
            var ids = new[] { SymbolUtilityServices.GetBlockModelSpaceId(db), SymbolUtilityServices.GetBlockPaperSpaceId(db) }
                .SelectMany(s => ((BlockTableRecord)s.Open(OpenMode.ForRead)).Cast<ObjectId>())
                .Where(id => id.Open(OpenMode.ForRead) is Entity e && (filter == null || filter.Matches(e))).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
        }

        /// <summary>The pickfirst set (what was selected before the command); Error when empty.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var ids = implied.Where(id => id.IsValid && !id.IsErased).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) => implied = selectedObjects ?? new ObjectId[0];
        public void SetImpliedSelection(SelectionSet selectionSet) => implied = selectionSet?.GetObjectIds() ?? new ObjectId[0];

        public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions options)
        {
            // A typed path is read here in place of AutoCAD's file dialog, and an empty answer
            // counts as Cancel.
            var a = Ask(options.Message + ": ");
            return a == null || a.Trim().Length == 0 ? new PromptFileNameResult(PromptStatus.Cancel, "") : new PromptFileNameResult(PromptStatus.OK, a.Trim());
        }

        public ViewTableRecord GetCurrentView() => new ViewTableRecord { CenterPoint = view.CenterPoint, Height = view.Height, Width = view.Width, ViewDirection = view.ViewDirection, Target = view.Target, ViewTwist = view.ViewTwist };
        /// <summary>
        /// The record is only stored and nothing is redrawn. In AutoCAD setting the view changes
        /// what the display shows.
        /// </summary>
        public void SetCurrentView(ViewTableRecord value) => view = value;

        /// <summary>The viewport of the current space: none in model space.</summary>
        public ObjectId CurrentViewportObjectId => ObjectId.Null;

        public void SwitchToModelSpace() => Document.Database.CurrentSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(Document.Database);
        /// <summary>
        /// Does nothing here. In AutoCAD this regenerates the drawing display.
        /// </summary>
        public void Regen() { }

        /// <summary>Runs an AutoCAD command: here it is passed on to the command line like a sent string.</summary>
        public Task CommandAsync(params object[] parameter)
        {
            // The returned task is already complete, so code awaiting it goes on before the sent
            // command runs. In AutoCAD, awaiting CommandAsync waits for the command.
            Document.SendStringToExecute(string.Join(" ", parameter.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))) + "\n", true, false, false);
            return Task.CompletedTask;
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static partial class Utils
    {
        /// <summary>Selects (highlights) the objects: they become the active editor's pickfirst set.</summary>
        public static void SelectObjects(ObjectId[] selection) => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(selection);
    }
}
