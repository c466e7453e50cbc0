// Stand-in for Autodesk.AutoCAD.Windows: not the real API. A palette set keeps its palettes and
// visibility (nothing is drawn); the colour dialog takes its answer from the editor's answer queue
// (stubs/AcadHost fills it from standard input): an index "1", "r,g,b" or "BOOK$NAME"; none or an
// empty line means Cancel.
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Windows
{
    public partial class PaletteSet
    {
        public PaletteSet(string name) { Name = name; }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public List<KeyValuePair<string, Control>> Palettes { get; } = new List<KeyValuePair<string, Control>>();

        public void Add(string name, Control control) => Palettes.Add(new KeyValuePair<string, Control>(name, control));
    }

    public partial class ColorDialog
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);

        public DialogResult ShowDialog()
        {
            var answer = Editor.Answers.Count > 0 ? Editor.Answers.Dequeue().Trim() : "";
            if (answer.Length == 0) return DialogResult.Cancel;
            var book = answer.Split('$');
            var rgb = answer.Split(',');
            Color = book.Length == 2 ? Colors.Color.FromNames(book[1], book[0])
                : rgb.Length == 3 ? Colors.Color.FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]))
                : Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, short.Parse(answer));
            return DialogResult.OK;
        }
    }
}
