/*
 * View model for the dialog that builds a surface from three input files. The constructor wires
 * three relay commands. Browse writes the chosen file path into the shared CmdOptions. OK hides
 * the host form and shows a loading window bound to this view model. Helper methods read the
 * space-separated coordinate files named in CmdOptions: two write "_converted" text files next to
 * the inputs and one returns boundary points. Another helper erases TIN surfaces in the active
 * drawing whose name matches CmdOptions.SurfaceName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Commands;
using SyroVel.PL.Models;
using SyroVel.PL.Views;
using SyroVel.Utils;
using DialogResult = System.Windows.Forms.DialogResult;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace SyroVel.PL.ViewModels
{
    public class SurfaceFromDisRegVM : BaseVM
    {
        public event DialogNotify SurfaceFromDisRegDialogOkPressed;
        public event DialogNotify SurfaceFromDisRegDialogCancelPressed;

        /// <summary>
        /// Kept so Execute can hide the dialog; _view is taken from it in the constructor.
        /// </summary>
        private HostForm _hostForm;
        private UserControl _view;
        private DialogResult _DialogResult;
        /// <summary>
        /// The same options instance the caller passed in. BrowseFile writes paths into it, and the
        /// converters and RemoveSurfaceIfExists read from it.
        /// </summary>
        private SurfaceFromDisRegM _CmdOptions;

        public DialogResult DialogResult
        {
            get { return _DialogResult; }
            set { _DialogResult = value; }
        }

        public SurfaceFromDisRegM CmdOptions
        {
            get { return _CmdOptions; }
            set { _CmdOptions = value; }
        }

        private string _ProgressTitle;

        public string ProgressTitle
        {
            get { return _ProgressTitle; }
            set { _ProgressTitle = value; }
        }

        /// <summary>
        /// Must be assigned before ProgressStepForward runs, which dereferences it without a null
        /// check.
        /// </summary>
        private ProgressBar _ProgressBarCtrl;

        public ProgressBar ProgressBarCtrl
        {
            get { return _ProgressBarCtrl; }
            set { _ProgressBarCtrl = value; }
        }

        /// <summary>
        /// hostForm must be non-null because its view is read immediately. The commands are created
        /// last, once CmdOptions is set.
        /// </summary>
        public SurfaceFromDisRegVM(HostForm hostForm, SurfaceFromDisRegM cmdOptions)
        {
            _hostForm = hostForm;
            _view = hostForm.view;

            CmdOptions = cmdOptions;

            CommandsInitialization();
        }
        
        private void SurfaceFromDisReg_DialogCancelPressed()
        {
            DialogResult = DialogResult.Cancel;
        }

        private void SurfaceFromDisReg_DialogOkPressed()
        {
            DialogResult = DialogResult.Cancel;
        }

        private void UpdateCmdOptionsByView()
        {
        }

        /// <summary>
        /// Hides the dialog, then shows a non-modal loading window. Show returns at once, so
        /// DialogResult becomes OK while that window is still open.
        /// </summary>
        private void Execute()
        {
            UpdateCmdOptionsByView();

            _hostForm.Hide();

            var window = new SurfaceFromDisRegLoadingView();
            // Using this view model as the data context lets the loading window bind to properties
            // such as ProgressTitle.
            window.DataContext = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs synchronously on the progress bar's dispatcher at Background priority, so it can be
        /// called from a worker thread.
        /// </summary>
        private void ProgressStepForward(int max, int val, string title)
        {
            ProgressBarCtrl.Dispatcher.Invoke(() =>
                {
                    ProgressTitle = title;
                    // Maximum is twice max. With max 50 and val 50, Maximum becomes 100 and the
                    // bar shows half full.
                    ProgressBarCtrl.Maximum = max * 2;
                    ProgressBarCtrl.Value = val;
                }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Reads the reg file, with one point per line as "x y z type", and writes the points as
        /// one line block after a "System2D" start text. Returns the path of the written file.
        /// </summary>
        private string ConvertRegFile()
        {
            List<List<mPoint3D>> regList = new List<List<mPoint3D>>();
            
            // Each line must have at least four fields separated by single spaces. Fewer fields
            // throw IndexOutOfRangeException, and a doubled space gives an empty field that fails
            // to parse.
            string[] lines = File.ReadAllLines(CmdOptions.RegFilePath);

            // Создаем список для хранения точек, относящихся к текущей линии
            List<mPoint3D> currentLinePoints = new List<mPoint3D>();

            // Обрабатываем каждую строку и добавляем точки в список
            foreach (string line in lines)
            {
                // Split the line into its individual components
                string[] values = line.Split(' ');

                // Extract the X, Y, Z coordinates
                double x = double.Parse(values[0].Trim(), CultureInfo.InvariantCulture);
                // double.Parse uses the invariant culture, so "12.5" reads the same in any
                // locale.
                double y = double.Parse(values[1].Trim(), CultureInfo.InvariantCulture);
                double z = double.Parse(values[2].Trim(), CultureInfo.InvariantCulture);
                string type = values[3];

                // Every point goes into the same list, so regList ends up holding exactly one
                // line.
                AddPointToCurrentLine(ref currentLinePoints, new mPoint3D(x, y, z, type));
            }

            // Added even when the file is empty; AddLineToOutput then writes nothing for it.
            regList.Add(currentLinePoints);
            var startString = "System2D";
            var sb = new StringBuilder(startString);

            foreach (var linePoints in regList)
            {
                var points = linePoints;
                AddLineToOutput(ref sb, ref points);
            }

            // Сохраняем склеенные линии в выходной файл
            string outputFilePath = CmdOptions.RegFilePath + "_converted";
            
            // The output path is the input path plus "_converted"; WriteAllText replaces any
            // existing file of that name.
            File.WriteAllText(outputFilePath, UtilsCommon.Join(Environment.NewLine, sb.ToString()));

            return outputFilePath;
        }

        /// <summary>
        /// Reads the dis file as "x y z" lines, reformats each with the fixed type "dis", and sorts
        /// them below a "System2D" header. Returns the path of the written file.
        /// </summary>
        private string ConvertDisFile()
        {
            // Split the input file into lines
            string[] lines = File.ReadAllLines(CmdOptions.DisFilePath);
            List<string> outList = new List<string>();
            outList.Add("System2D");

            foreach (string line in lines)
            {
                // Split the line into its individual components
                string[] values = line.Split(' ');

                // Extract the X, Y, Z coordinates
                double x = double.Parse(values[0]);
                // Unlike ConvertRegFile, these parses use the current culture, so the decimal
                // separator expected depends on the machine's locale.
                double y = double.Parse(values[1]);
                double z = double.Parse(values[2]);
                string type = "dis";

                // Three fixed decimals: x = 12.5, y = 3, z = 0.25 become "12.500 3.000 0.250 dis",
                // with the separator taken from the current culture.
                var formatStr = "{0:F3} {1:F3} {2:F3} {3}";

                outList.Add(String.Format(formatStr, x, y, z, type));
            }

            // Sorts from index 1 so the header stays first. The default comparer orders the lines
            // as text, not by number, so "10.000 …" comes before "2.000 …". An empty file gives a
            // count of zero and sorts nothing.
            outList.Sort(1, outList.Count - 1, null);

            // Save the sorted lines to the output file in the specified format
            string outputFilePath = CmdOptions.DisFilePath + "_converted";
            File.WriteAllText(outputFilePath, UtilsCommon.Join(Environment.NewLine, outList));

            return outputFilePath;
        }

        private void AddPointToCurrentLine(ref List<mPoint3D> linePoints, mPoint3D point)
        {
            linePoints.Add(point);
        }
        
        /// <summary>
        /// Writes a header holding the first point (with its description) and the last point, then
        /// every point on its own line. A list of zero points adds nothing.
        /// </summary>
        private void AddLineToOutput(ref StringBuilder sb, ref List<mPoint3D> linePoints)
        {
            if (linePoints.Count > 0)
            {
                // Записываем текущую линию в выходной файл
                var lineStartPoint = linePoints[0];
                var lineEndPoint = linePoints[linePoints.Count - 1];
                var min3DStr = "{0:F3} {1:F3} {2:F3} {3}";
                var max3DStr = "{0:F3} {1:F3} {2:F3}";
                var min = String.Format(
                    min3DStr,
                    lineStartPoint.X,
                    lineStartPoint.Y,
                    lineStartPoint.Z,
                    lineStartPoint.Descr
                );
                var max = String.Format(
                    max3DStr,
                    lineEndPoint.X,
                    lineEndPoint.Y,
                    lineEndPoint.Z
                );
                // Example: first point (1, 2, 3, "a") and last point (4, 5, 6) give " L [1.000
                // 2.000 3.000 a;4.000 5.000 6.000]".
                var lStr = $" L [{min};{max}]";

                sb.AppendLine(lStr);

                foreach (mPoint3D point in linePoints)
                {
                    var pointStr = String.Format(
                        "{0:F3} {1:F3} {2:F3} {3}",
                        point.X,
                        point.Y,
                        point.Z,
                        point.Descr
                    );
                    
                    sb.AppendLine(pointStr);
                }
            }
        }

        /// <summary>
        /// Reads the boundary file and keeps only the first two fields of each line as x and y,
        /// parsed with the current culture.
        /// </summary>
        private Point3dCollection ConvertedBouFile()
        {
            Point3dCollection point3Ds = new Point3dCollection();

            // Split the input file into lines
            string[] lines = File.ReadAllLines(CmdOptions.BouFilePath);

            foreach (string line in lines)
            {
                // Split the line into its individual components
                string[] values = line.Split(' ');

                // Extract the X, Y, Z coordinates
                double x = double.Parse(values[0]);
                double y = double.Parse(values[1]);

                // Z is forced to 0, so boundary points lie flat whatever the file holds.
                point3Ds.Add(new Point3d(x, y, 0));
            }

            return point3Ds;
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for a null or empty path or an
        /// inaccessible file.
        /// </summary>
        private bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Erases from the active drawing every TIN surface whose name equals
        /// CmdOptions.SurfaceName.
        /// </summary>
        private void RemoveSurfaceIfExists()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                .MdiActiveDocument;
            var db = doc.Database;
            var acSelFilt_Name = "Name";
            var selFilt = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<and"),
                new TypedValue((int)DxfCode.Start, "TIN_SURFACE"),
                new TypedValue((int)DxfCode.SoftPointerId, acSelFilt_Name),
                new TypedValue((int)DxfCode.Operator, "and>"),
            });

            var psr = doc.Editor.SelectAll(selFilt);

            // A status other than OK, for example when nothing matches the filter, returns without
            // opening a transaction.
            if (psr.Status != PromptStatus.OK)
            {
                return;
            }

            using (var t = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (SelectedObject so in psr.Value)
                {
                    // Open the selected object for write
                    ObjectId id = so.ObjectId;

                    // Each selected object is opened for write before its type is checked, so the
                    // erase can happen in the same step.
                    var entity = (Entity)t.GetObject(id, OpenMode.ForWrite);

                    if (entity is TinSurface newTinSurface)
                    {
                        // String == is an ordinal, case-sensitive comparison, so "Surface1" does
                        // not match "surface1".
                        if (newTinSurface.Name == CmdOptions.SurfaceName)
                        {
                            entity.Erase();
                        }
                    }
                }

                // Without the commit, ending the using block would roll back the erasures.
                t.Commit();
            }
        }
        
        /// <summary>
        /// Each CanExecute lambda ignores its parameter and returns true, so the three commands are
        /// always enabled.
        /// </summary>
        private void CommandsInitialization() // данный метод вызывается внутри конструктора
        {
            DialogOkCmd = new RelayCommand(DialogOk, param => DialogOk_CanExecute());
            DialogCancelCmd = new RelayCommand(DialogCancel, param => DialogCancel_CanExecute());
            BrowseFileCmd = new RelayCommand(BrowseFile, param => BrowseFile_CanExecute());
        }

        private ICommand _DialogOkCmd;

        public ICommand DialogOkCmd
        {
            get { return _DialogOkCmd; }
            set { _DialogOkCmd = value; }
        }

        public bool DialogOk_CanExecute()
        {
            return true;
        }

        private void DialogOk(object o)
        {
            Execute();
        }

        private ICommand _DialogCancelCmd;

        public ICommand DialogCancelCmd
        {
            get { return _DialogCancelCmd; }
            set { _DialogCancelCmd = value; }
        }

        public bool DialogCancel_CanExecute()
        {
            return true;
        }

        private void DialogCancel(object o)
        {
            SurfaceFromDisReg_DialogCancelPressed();
        }

        private ICommand _BrowseFileCmd;

        public ICommand BrowseFileCmd
        {
            get { return _BrowseFileCmd; }
            set { _BrowseFileCmd = value; }
        }

        public bool BrowseFile_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The command parameter decides which path receives the chosen file. A null parameter
        /// throws at ToString before the dialog opens.
        /// </summary>
        private void BrowseFile(object o)
        {
            string controlName = o.ToString();

            string initDir = null;
            string filter = null;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = initDir;
            dlg.Filter = filter;
            var res = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; cancelling or closing the dialog leaves every
            // path unchanged.
            if (res == true)
            {
                // The checks run in order Reg, Dis, Bou, so a name containing both "Reg" and "Dis"
                // sets only RegFilePath. A name containing none of them discards the choice.
                if (controlName.Contains("Reg"))
                {
                    CmdOptions.RegFilePath = dlg.FileName;
                    return;
                }

                if (controlName.Contains("Dis"))
                {
                    CmdOptions.DisFilePath = dlg.FileName;
                    return;
                }

                if (controlName.Contains("Bou"))
                {
                    CmdOptions.BouFilePath = dlg.FileName;
                    return;
                }
            }
        }
    }
}
