/*
 * Dialog for creating a root library or editing a root or sub library shown in the parent
 * explorer's tree view. The constructor picks the mode, and edit mode copies the selected tree
 * node's Library into the text boxes and rebuilds the colour swatch from the stored colour string.
 * OK runs ValidateInput and builds a new Library from the text boxes. It then updates the tree and
 * either the main INI in the assembly folder or the sub INI inside the library folder. The dialog
 * hides instead of closing and sets DialogResult for the caller.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using WelroNo.Utils;
using WelroNo.UI.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using static WelroNo.Utils.Helper;
using MessageBox = System.Windows.MessageBox;

namespace WelroNo.UI.View
{
    /// <summary>
    /// Interaction logic for AddLibraryDLG.xaml
    /// </summary>
    public partial class AddLibraryDLG : Window
    {
        /// <summary>
        /// Supplies the tree view, the INI file names and the file type filter used when saving.
        /// </summary>
        private DwgExplorerDialog _parent = null;
        private CreateOrEditLib _mode;       
        /// <summary>
        /// Holds the library as it was before editing, so its old entry can be removed from the
        /// main INI.
        /// </summary>
        private Library LibToEdit = null;
        private Library SubLibToEdit = null;
        private bool isRootLibrary = false;
        /// <summary>Identifies the <see cref="CancelButtonClick"/> routed event.</summary>
        public static readonly RoutedEvent CancelButtonClickEvent = EventManager.RegisterRoutedEvent("CancelButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AddLibraryDLG));

        public AddLibraryDLG(DwgExplorerDialog parent, CreateOrEditLib mode)
        {                        
            InitializeComponent();
            _mode = mode;
            _parent = parent;
            // The colour box cannot be typed into; it is filled only from the colour dialog in
            // btn_ChooseColor_Click.
            tbColour.IsReadOnly = true;
            tbColour.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
            // A mode matching neither branch leaves the fields as declared in XAML.
            if (_mode == CreateOrEditLib.CreateNewRootLibrary)
            { 
                MyInitCreateNewLibrary();
            }
            else if (_mode == CreateOrEditLib.EditExistingRootLibrary || _mode == CreateOrEditLib.EditExistingSubLibrary)
            {
                MyInitEditExistingLibrary();
            }


        }
        private void MyInitEditExistingLibrary()
        {

            btnOK.IsEnabled = true;

            // Edit mode needs a selected tree item whose Tag is the Library to edit.
            var selected = _parent.treeview_Folders.SelectedItem as TreeViewItem;
            // The path box is editable only for top-level nodes, whose parent is the TreeView
            // itself; sub library paths stay locked.
            if (selected.Parent.GetType() == typeof(TreeView))
                tbBrowse.IsEnabled = true;
            else
                tbBrowse.IsEnabled = false;           
            
            LibToEdit = selected.Tag as Library;
            tbBrowse.Text = LibToEdit.Path;
            tbLibName.Text = LibToEdit.Name;
            tbLayer.Text = LibToEdit.Layer;
            tbColour.Text = LibToEdit.Colour;


            Autodesk.AutoCAD.Colors.Color clr = null;
            


            try
            {
                // The colour string is split on ":::" into a value field, a colour method field
                // and a book name field, with empty pieces dropped.
                string[] split1 = {":::"};
                string[] colorArray = LibToEdit.Colour.Split(split1, StringSplitOptions.RemoveEmptyEntries);
                // For method code 195 the value is a colour name from red through white, mapped to
                // 1-7, or else a number parsed directly, e.g. "white" gives 7 and "40" gives 40.
                if ((int)acd.ConvertStringToColorMethod(colorArray[1]) == 195)
                {
                    short index = 0;
                    if (colorArray[0] == "red")
                        index = 1;
                    else if (colorArray[0] == "yellow")
                        index = 2;
                    else if (colorArray[0] == "green")
                        index = 3;
                    else if (colorArray[0] == "cyan")
                        index = 4;
                    else if (colorArray[0] == "blue")
                        index = 5;
                    else if (colorArray[0] == "magenta")
                        index = 6;
                    else if (colorArray[0] == "white")
                        index = 7;
                    else
                    {
                        index = (short)int.Parse(colorArray[0]);
                    }

                    clr = Autodesk.AutoCAD.Colors.Color.FromColorIndex(acd.ConvertStringToColorMethod(colorArray[1]), index);
                }
                else if (((int)acd.ConvertStringToColorMethod(colorArray[1]) == 194) && (colorArray[2] == "none"))
                {
                    // The value field is "R,G,B" and each component uses the first byte of
                    // BitConverter's output, the low byte on little-endian machines, e.g. 300
                    // becomes 44.
                    string[] split2 = {","};
                    string[] rgb = colorArray[0].Split(split2,StringSplitOptions.RemoveEmptyEntries);
                    clr = Autodesk.AutoCAD.Colors.Color.FromRgb(BitConverter.GetBytes(int.Parse(rgb[0]))[0], BitConverter.GetBytes(int.Parse(rgb[1]))[0], BitConverter.GetBytes(int.Parse(rgb[2]))[0]);
                }
                else if (((int)acd.ConvertStringToColorMethod(colorArray[1]) == 194) && (colorArray[2] !="none"))
                {
                    // With a book name present, FromNames looks the colour name up in that book.
                    clr = Autodesk.AutoCAD.Colors.Color.FromNames(colorArray[0], colorArray[2]);
                }
            }
            catch (Exception)
            {
                // Any missing field, parse failure or lookup exception falls back to ACI 7.
                clr = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 7);
            }
            // clr stays null when the method code matches neither branch, and the swatch is then
            // left unchanged.
            if (clr != null)
            {
                // The resolved AutoCAD colour's ARGB bytes are copied into a WPF colour for the
                // swatch brush.
                System.Drawing.Color c = clr.ColorValue;
                System.Windows.Media.Color color = new System.Windows.Media.Color();
                color.A = c.A;
                color.R = c.R;
                color.G = c.G;
                color.B = c.B;
                SolidColorBrush br = new SolidColorBrush();
                
                br.Color = color;
                rec_Color.Fill=br;                
            }
            

        }
        private void MyInitCreateNewLibrary()
        {
            CleanAllFields();
        }
        
        private void CleanAllFields()
        {
            tbBrowse.Text = String.Empty;
            tbLibName.Text = String.Empty;
            tbLayer.Text = String.Empty;
            tbColour.Text = String.Empty;
        }
        /// <summary>
        /// Text is copied as entered, without trimming.
        /// </summary>
        private Library CreateLibraryFromFormFields()
        {
            var lib = new Library();
            lib.Path = tbBrowse.Text;
            lib.Name = tbLibName.Text;
            lib.Layer = tbLayer.Text;
            lib.Colour = tbColour.Text;
            return lib;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window instance alive, so the caller can still read its state.
            DialogResult = false;
            Hide();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string _str = String.Empty;
            // All errors are collected and shown together, one per line, and nothing is saved
            // while any exist.
            List<string> _dataErr = ValidateInput();
            foreach (var err in _dataErr)
                _str = _str + err +"\n";
            if (_str.Length > 0)
                MessageBox.Show(_str);
            else
            {
                // Used only in the sub library branch below.
                var selected = _parent.treeview_Folders.SelectedItem as TreeViewItem;              
                var tempLib = CreateLibraryFromFormFields();                

                if (_mode == CreateOrEditLib.CreateNewRootLibrary)
                {
                    // A new root library is added to the tree first, then appended to the main
                    // INI.
                    _parent.AddLibraryToTreeView(tempLib);
                    string path = System.IO.Path.Combine(Helper.GetAssemblyLocation(), _parent.mainINIname);
                    Helper.AppendLibraryToINI(tempLib, path);
                    DialogResult = true;                    
                    Hide();
                }
                if (_mode == CreateOrEditLib.EditExistingRootLibrary)
                {
                    
                    string path = System.IO.Path.Combine(Helper.GetAssemblyLocation(), _parent.mainINIname);
                    // The entry is removed using the pre-edit values, then the tree is updated and
                    // the new values appended, so a rename leaves no stale entry.
                    Helper.RemoveLibraryFromINI(LibToEdit, path);//remove lib from ini file

                    _parent.EditLibraryInTreeView(tempLib);

                    Helper.AppendLibraryToINI(tempLib, path);
                    DialogResult = true;
                    Hide();
                }
                if (_mode == CreateOrEditLib.EditExistingSubLibrary)
                {
                    // The header is the name plus a counter built from the folder and the parent's
                    // file type filter. The Tag is replaced so later edits read the new values.
                    selected.Header = tempLib.Name + Helper.BuildTreeNodeBlockCounter(tempLib.GetPathAsDirInfo(), _parent.filesOfType);
                    selected.Tag = tempLib;

                    // Sub library settings live in an INI inside the library folder, and its
                    // content is replaced with tempLib.ToString().
                    string subIniPath = System.IO.Path.Combine(tempLib.Path, _parent.subINIname);

                    Helper.ReWriteINI(subIniPath, tempLib.ToString());

                    DialogResult = true;
                    Hide();
                }

        }
            
      }
        private void Browse_Click(object sender, RoutedEventArgs e)
        {

            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Select a folder";
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tbBrowse.Text = folderBrowserDialog.SelectedPath;
                    // Only in create mode does the name default to the folder's last segment, e.g.
                    // C:\Blocks\Doors gives "Doors".
                    if (_mode == CreateOrEditLib.CreateNewRootLibrary)
                    {

                        var temp = new DirectoryInfo(tbBrowse.Text);
                        tbLibName.Text = temp.Name;
                    }
                }
                    
            }
        }
        private static bool IsStringMissing(string value)
        {
            // Whitespace-only text counts as missing.
            return String.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }
        private static bool IsValidPathAddress(string value)
        {
            var dir = new DirectoryInfo(value);
            if (dir.Exists)
                return true;
            return false;
        }
        /// <summary>
        /// The value must be non-empty; ValidateInput calls this only after IsStringMissing has
        /// passed, so value[0] exists.
        /// </summary>
        private static bool IsValidLayerName(string value)
        {
            char[] arr = {'<','>','/','\\','"',':',';','?','*','|',',','=','`'};
            if (value[0] == ' ')
                return false;
            else if (IsStringContainsCharArr(value, arr))
                return false;
            else 
                return true;                        
        }
        private static bool IsStringContainsCharArr(string str, char[] arr)
        {
            foreach (var c in arr)
            {
                if (str.Contains(c))
                    return true;
            }
            return false;
        }
                
        private List<string> ValidateInput()
        {
            var ret = new List<string>();
            // tempLib receives the path and name only when they pass, and is then used for the
            // duplicate check.
            var tempLib = new Library();

            if (IsStringMissing(tbBrowse.Text))
                ret.Add("Library path is missing.");
            else if (!IsValidPathAddress(tbBrowse.Text))
                ret.Add("Directory is not exist");
            else
                tempLib.Path = tbBrowse.Text;

            if (IsStringMissing(tbLibName.Text))
                ret.Add("Library name is missing.");
            else
                tempLib.Name = tbLibName.Text;

            // Adds at most one message, however many '[', ']' or '=' characters the name holds.
            if (tbLibName.Text.Length > 0)
            {
                var char2Check = tbLibName.Text;
                for (int i = 0; i < char2Check.Length; i++)
                {
                    char c = char2Check[i];
                    if (c == '[' || c == ']' || c == '=')
                    {
                        ret.Add("Wrong characters in library name: '[' ,']' ,'='.");
                        break;
                    }
                }
            }


            // The duplicate check runs only in create mode, so an edited library can keep its own
            // name.
            if (_mode == CreateOrEditLib.CreateNewRootLibrary)
                if (_parent.IsLibraryExistInTreeView(tempLib))
                        ret.Add("The current library name is already exist.");

            if (IsStringMissing(tbLayer.Text))
                ret.Add("Library layer is missing.");
            else if (!IsValidLayerName(tbLayer.Text))
                ret.Add("Wrong layer name (starts with spacbar or containts wrong characters: < > / \\ \" : ; ? * | , = `)");

            if (IsStringMissing(tbColour.Text))
                ret.Add("Library colour is missing.");

            return ret;
        }
        /// <summary>Raised when the user clicks the button.</summary>
        public event RoutedEventHandler CancelButtonClick {
            add { AddHandler(CancelButtonClickEvent, value); }
            remove { RemoveHandler(CancelButtonClickEvent, value); }
        }

        private void chStatus_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chStatus_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void chStatus_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Parses "R,G,B". Text without a comma, with a count other than three, or with a parse
        /// error gives white, e.g. "10,20,30" gives 10,20,30 and "10,20" gives white. The byte cast
        /// keeps only the low byte.
        /// </summary>
        private System.Windows.Media.Color RGB2Color(string rgb)
        {
            if (rgb.Contains(","))
            {
                try
                {
                    var colorArry = rgb.Split(',');
                    System.Windows.Media.Color retColor = new System.Windows.Media.Color();
                    if (colorArry.Length == 3)

                    {
                        retColor.R = (byte)int.Parse(colorArry[0]);
                        retColor.G = (byte)int.Parse(colorArry[1]);
                        retColor.B = (byte)int.Parse(colorArry[2]);
                    }
                    else
                        return new System.Windows.Media.Color() { R = (byte)255, G = (byte)255, B = (byte)255 };
                    return retColor;
                }
                catch (Exception)
                {
                    return new System.Windows.Media.Color() { R = (byte)255, G = (byte)255, B = (byte)255 };
                }

            }
            return new System.Windows.Media.Color() { R = (byte)255, G = (byte)255, B = (byte)255 };
        }

        private void btn_ChooseColor_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is seeded with the current text and returns null on cancel; otherwise
            // str[0] is the colour string to store and str[1] to str[4] are A, R, G and B.
            string[] str = acd.ShowColorDialog(tbColour.Text);         
            if (str != null)
            {
                tbColour.Text = str[0];///colors according to Autodesk.AutoCAD.Colors.ColorMethod 
                // If parsing fails, the text is already updated but the swatch keeps its old fill.
                try {
                    //change rec_Color.Fill
                    System.Windows.Media.Color c = new System.Windows.Media.Color();
                    c.A = BitConverter.GetBytes(int.Parse(str[1]))[0];
                    c.R = BitConverter.GetBytes(int.Parse(str[2]))[0];
                    c.G = BitConverter.GetBytes(int.Parse(str[3]))[0];
                    c.B = BitConverter.GetBytes(int.Parse(str[4]))[0];

                    SolidColorBrush br = new SolidColorBrush();

                    br.Color = c;
                    rec_Color.Fill = br;
                }
                catch { 
                    //do nothing
                }                
            }
        }
        /// <summary>
        /// Sets the colour text and tints the box background with the colour that RGB2Color parses
        /// from it.
        /// </summary>
        private void changeDlgColorField(string str)
        {
            tbColour.Text = str;
            System.Windows.Media.Color c = RGB2Color(tbColour.Text);
            tbColour.Background = new SolidColorBrush(c);
        }
    }
}
