/*
 * Adds AutoCAD commands that turn the current drawing into a tool on a tool palette. PTK_Test1
 * asks once per session for an .atc file name and keeps its folder and base name in static fields.
 * It writes a one-line .scr file into a Scripts subfolder, then sends LISP that runs SCRIPT on the
 * .atc path, loads PTK_Test1.lsp from the drawing's folder and calls TP-CREATE. TP-CREATE is
 * defined here as a LISP function: it finds or creates a palette named "My dummy palette" and adds
 * a command tool whose icon is the drawing thumbnail saved into the Images subfolder. EXECSCR
 * prints the contents of a script file.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.ToolPalette;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ap = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.C3DData.Commands.PTK_TestCMD
{
    public class PTK_Test1CMD : IC3DCMD
    {
        private const string CMDName = "PTK_Test1";
        private Version _Version;
        private const string Space = " ";
        private const string Dot = ".";
        private const string BackSlash = "\\";
        private const string Slash = "/";
        private const string DwgExtension = ".dwg";
        private const string TxtExtension = ".txt";
        private const string BmpExtension = ".bmp";
        private const string ImagesFolder = "Images";
        private const string ScriptsFolder = "Scripts";

        public Version Version { get => _Version; set => _Version = value; }

        public PTK_Test1CMD()
        {
            Version = new Version(2024, 1, 1);
        }

        [CommandMethod(CMDName)]
        public void Execute()
        {
            Document doc = Ap.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // The static fields start empty, so only the first run in a session prompts for a
            // location, and later runs reuse it. If the prompt is cancelled, or the name has no
            // backslash or no dot, the fields stay empty and nothing else is done.
            if (DirectoryPath == "" || ModelName == "")
            {
                PromptSaveFileOptions prmtSvFlOptn = new("Введите название файла для сохранения готого тулбара");
                prmtSvFlOptn.Filter = "Файлы тулбаров (*.atc)|*.atc";
                PromptFileNameResult prmpFllNmRslt = ed.GetFileNameForSave(prmtSvFlOptn);

                if (File.Exists(prmpFllNmRslt.StringResult))
                {
                    // An existing file with the chosen name is deleted, and a failed delete is
                    // ignored.
                    try { File.Delete(prmpFllNmRslt.StringResult); } catch { };
                }

                if (prmpFllNmRslt.Status == PromptStatus.OK)
                {
                    if (prmpFllNmRslt.StringResult.Contains('\\'))
                    {
                        int lastIndex = prmpFllNmRslt.StringResult.LastIndexOf('\\');
                        // The path is split at the last backslash: "D:\Out\Road.atc" gives the
                        // folder "D:\Out" and the name "Road".
                        DirectoryPath = prmpFllNmRslt.StringResult.Substring(0, lastIndex);
                        string fileNm = prmpFllNmRslt.StringResult.Substring(lastIndex + 1);
                        if (fileNm.Contains('.'))
                        {
                            ModelName = fileNm.Substring(0, fileNm.LastIndexOf('.'));

                            // Images receives the thumbnail bitmaps and Scripts the .scr files;
                            // CreateDirectory does nothing if a folder already exists.
                            Directory.CreateDirectory(DirectoryPath + "\\Images");
                            Directory.CreateDirectory(DirectoryPath + "\\Scripts");
                        }
                    }
                }
            }
            

            if (DirectoryPath != "" && ModelName != "")
            {
                string fileNamePart = ModelName;
                // ModelCount keeps each run's files distinct: the first run uses "Road", then
                // "Road_1", "Road_2" and so on. It is incremented only after the commands are
                // sent.
                if (ModelCount > 0) { fileNamePart += "_" + ModelCount.ToString(); }
                string globalPath = DirectoryPath + "\\" + fileNamePart + ".atc";
                string scriptFilePath = DirectoryPath + "\\Scripts\\" + fileNamePart + ".scr";
                // The script holds only TP-CREATE and the bitmap name, and WriteAllText overwrites
                // any script of the same name.
                File.WriteAllText(scriptFilePath, "TP-CREATE " + fileNamePart + ".bmp");
                object value = Ap.GetSystemVariable("DWGPREFIX");
                // Backslashes become forward slashes so the paths can sit inside LISP string
                // literals without escaping.
                string relativeGlobalPath = globalPath.Replace("\\", "/");
                string relativeScriptFilePath = scriptFilePath.Replace("\\", "/");
                string scriptCommand = "(command \"SCRIPT\" \"" + relativeGlobalPath + "\")" + '\n';
                // DWGPREFIX is the folder of the current drawing, so PTK_Test1.lsp is loaded from
                // beside the drawing.
                string loadAndCreateCommand = "(load \"" + value.ToString().Replace("\\", "/") + "PTK_Test1.lsp" + "\") (TP-CREATE  " + '\u0022' + fileNamePart + ".bmp" + '\u0022' + " \"" + relativeScriptFilePath + "\")";
                string InsertString = scriptCommand + loadAndCreateCommand;
                // Up to 255 characters, both LISP expressions go in one call. Anything longer is
                // sent as two calls in order, the SCRIPT call first.
                if (InsertString.Length <= 255)
                {
                    doc.SendStringToExecute(InsertString, false, false, false);
                }
                else
                {
                    doc.SendStringToExecute(scriptCommand + '\n', false, false, false);
                    doc.SendStringToExecute(loadAndCreateCommand, false, false, false);
                }

                ed.WriteMessage("Выполнено сохранение  " + globalPath + '\n');

                ModelCount++;
            }
        }

        private static string DirectoryPath = "";
        private static string ModelName = "";
        private static int ModelCount = 0;

        /// <summary>
        /// Called from LISP as (TP-CREATE "name.bmp" "path.scr"). With no arguments, a count other
        /// than two, or a non-text argument, it prints a message and returns nil. On success it
        /// returns the bitmap name to LISP.
        /// </summary>
        [LispFunction("TP-CREATE")]
        public ResultBuffer CreateToolPaletteCommand(ResultBuffer rb)
        {
            Document doc = Ap.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (rb == null)
            {
                ed.WriteMessage("Одна строка BMP\n");
            }
            else
            {
                Array rbArray = rb.AsArray();
                if (rbArray.Length != 2)
                {
                    ed.WriteMessage("(TP-CREATE \"Model_Name.bmp\" \"Script_Name.scr\")\n");
                }
                else
                {
                    TypedValue valueTV0 = (TypedValue)rbArray.GetValue(0);
                    TypedValue valueTV1 = (TypedValue)rbArray.GetValue(1);
                    if ((valueTV0.TypeCode == (int)LispDataType.Text)
                        && (valueTV1.TypeCode == (int)LispDataType.Text))
                    {
                        string bmpFile = Convert.ToString(valueTV0.Value);
                        // Forward slashes from the LISP side are turned back into backslashes
                        // before the path is used.
                        string scrFile = Convert.ToString(valueTV1.Value).Replace("/", "\\");
                        if (!CreatePalette(doc.Database, bmpFile, scrFile))
                        {
                            return null;
                        }
                        else return new ResultBuffer(new TypedValue(
                                    (int)LispDataType.Text, valueTV0.Value));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds or creates the target palette, adds one command tool to it, and reloads the
        /// catalogs so the tool shows up.
        /// </summary>
        private bool CreatePalette(Database db, string pathToBmp, string pathToScript)
        {
            // Получение менеджера т/навигации и инициализации переменных под него
            ToolPaletteManager manager = ToolPaletteManager.Manager;
            // The GUID in DummyTool's Guid attribute identifies its stock catalog. The palette
            // search below runs only when that catalog is already registered.
            var attr = (Attribute.GetCustomAttribute(typeof(DummyTool), typeof(System.Runtime.InteropServices.GuidAttribute)) as System.Runtime.InteropServices.GuidAttribute);
            Guid guid = new(attr.Value);

            // Создание тестового тула из стокового каталога
            DummyTool newDummyTool = new();

            Catalog catalog;
            Palette palette = null;
            if ((manager.StockToolCatalogs.Find(guid) != null))
            {
                foreach (CatalogItem item in ToolPaletteManager.Manager.Catalogs)
                {
                    for (int i = 0; i < item.ChildCount; i++)
                    {
                        var child = item.GetChild(i);
                        if (child != null)
                        {
                            // The first child named "My dummy palette" in any catalog is taken,
                            // and both loops stop once it is found.
                            if (child.Name == "My dummy palette")
                            {
                                palette = child as Palette;
                                break;
                            }
                        }
                    }                    
                    if (palette != null)
                    {
                        break;
                    }
                }                
            }

            // If no palette was found, a new stock catalog and a new palette are created through
            // DummyTool.
            if(palette == null)
            {
                catalog = newDummyTool.CreateStockTool("Civil 3D import-export tools");
                palette = newDummyTool.CreatePalette(catalog, "My dummy palette");
            }           

            //----------------------- Создаем Command tool как элемент палитры --------------
            ImageInfo imginfo = new ImageInfo();
            // The drawing thumbnail is saved into the Images folder under this run's model
            // directory and used as the tool icon; without a thumbnail, no image file is set.
            if (db.ThumbnailBitmap != null)
            {
                string pttxt = DirectoryPath + "\\Images\\" + pathToBmp + ".bmp";
                db.ThumbnailBitmap.Save(pttxt);
                imginfo.ResourceFile = pttxt;
            }
            // The icon size is set either way. The tool created next runs LISP that loads
            // InsertScrpts.lsp and calls INSERTSCRPTS with the script path in forward slashes.
            imginfo.Size = new System.Drawing.Size(65, 65);

		    // Создание экземпляра т/навигация "CommandTool"
            _ = newDummyTool.CreateCommandTool(
                (Package)palette,      // Захваченный объект Палитры
                pathToBmp,      // Имя изображения
				imginfo,          // Настройки изображения (может быть и нулл)			  
				"(load \"InsertScrpts.lsp\") (INSERTSCRPTS \"" + pathToScript.Replace("\\", "/") + "\")\n");       // Выполняемая команда

            // ------------------ Загружаем каталоги т/навигатора. --------------
            manager.LoadCatalogs();

            return true;
        }

        /// <summary>
        /// Asks for a script path and, if the file exists, writes "_.-SCRIPT " followed by the
        /// file's text to the command line as a message; the text is shown, not run.
        /// </summary>
        [CommandMethod("EXECSCR")]
        public void ExecuteScript()
        {
            Document doc = Ap.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptResult scriptRes = ed.GetString("Запись");

            if(scriptRes.Status == PromptStatus.OK)
            {
                string path = scriptRes.StringResult.Replace("/", "\\");
                if (File.Exists(path))
                {
                    string text = File.ReadAllText(path);
                    ed.WriteMessage("_.-SCRIPT {0}\n", new object[] { text });
                }
            }            
        }
    }


    /// <summary>
    /// The Guid attribute's value is what CreatePalette reads back to look up this tool's stock
    /// catalog.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)] // Необходимо открыть доступ к пользовательскому классу из кода AutoCAD.
    [Guid("3B725500-0451-4081-A1BB-B37CE6A65767")] // Прописать уникальный GUID
    [Tool("MyDummyTool", "IDB_TOOL")] // Атрибуты класса.
    public class DummyTool : CustomToolBase
    {
        public DummyTool() : base()
        {
        }
    }
}
