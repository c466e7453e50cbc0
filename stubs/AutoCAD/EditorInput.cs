// Stand-in for Autodesk.AutoCAD.EditorInput: not the real API. Messages go to standard output;
// prompts take their answers from the Answers queue that stubs/AcadHost fills from standard input.
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public partial class Editor
    {
        internal Editor(Document document) { Document = document; }

        public Document Document { get; }

        /// <summary>Prompt answers, one a line, taken in order; none left means the user cancelled.</summary>
        public static Queue<string> Answers { get; } = new Queue<string>();

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }
    }
}
