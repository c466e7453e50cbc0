/*
 * WPF panel that browses block libraries in a tree and shows the drawings of the selected library
 * as thumbnails. Root libraries come from an INI file beside the assembly; subfolders load only
 * when a node is expanded, taking their settings from their own INI file or copying the parent's.
 * Selecting a node rereads its folder into a cached list, and the text filter works over that
 * cache. A double-click stores the block's path, layer and colour settings in static fields and
 * sends the dwgxn command, whose LISP side then reads them back through GetDWXNargs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using WelroNo.UI.Model;
using System.Windows.Markup;
using System.Drawing;
using WelroNo.Utils;
using System.Windows.Media;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Input;
using System.Linq;
using static WelroNo.Utils.Helper;
using Microsoft.Win32;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Geometry;
using WelroNo.UI.ViewModel;

namespace WelroNo.UI.View
{
  public partial class DwgExplorerDialog : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Set to the node most recently added by AddLibraryToTreeView or EditLibraryInTreeView;
    /// EditLibrary_Click reads it after the edit dialog to find the replacement node.
    /// </summary>
    public static TreeViewItem CurrentEditedLibrary = null;
    /// <summary>
    /// Only used for the block counts in node headers; FillListView has its own *.dwg pattern.
    /// </summary>
    public String[] filesOfType = new String[] { "dwg" };
    #region parameters to pass to LISP
    /// <summary>
    /// These are static so that the values written by the double-click handler are visible to
    /// whichever instance answers the GetDWXNargs call.
    /// </summary>
    static string pathArg = string.Empty;
    static string layerArg = string.Empty;
    static string colorTypeArg = string.Empty;
    static string colorArg = string.Empty;
    static DwgBlock currGlobalItem = null;
    #endregion
    /// <summary>
    /// Looked up on each access, so it always targets the currently active drawing.
    /// </summary>
    public Editor autoCADeditor
    {
      get
      {
        Document curDoc = AcadApp.DocumentManager.MdiActiveDocument;
        Editor curEditor = curDoc.Editor;
        return curEditor;
      }
    }
    public double ImgWidth { get; set; }
    public double ImgHeight { get; set; }
    /// <summary>
    /// With ratio 1.0 thumbnails stay square: a slider value of 120 gives 120 by 120.
    /// </summary>
    private const double imageRatioHeight = 1.0; //1/1
    public string mainINIname = "dwgexplorermain.ini";
    public string subINIname = "dwgexplorersub.ini";
    public DirectoryInfo assemblyDir = null;
    //Filter
    public List<DwgBlock> _cashList = null;
    //Filter active
    public bool isActiveFilter = false;

    public DwgBlock curItemGlobal = null;

    public DwgExplorerDialog()
    {
      InitializeComponent();
      MyInit();
    }

    private void MyInit()
    {
      // Both INI files are located in the folder of the running assembly, not the working
      // directory.
      assemblyDir = new DirectoryInfo(Helper.GetAssemblyLocation());
      string path = System.IO.Path.Combine(assemblyDir.FullName, mainINIname);
      tbFilter.Text = string.Empty;
      List<Library> iniLibraryList = Helper.ReadINI(path);//default type = 0, mainLib
      // A null result from ReadINI leads to creating an empty main INI so later edits have a file
      // to write; no libraries are shown in that case.
      if (iniLibraryList==null)
      {
        iniLibraryList = new List<Library>();
        // FileMode.Create creates or truncates the file, and Close releases the handle at once.
        File.Open(path, FileMode.Create).Close();
      }
      else
      {
        foreach (Library lib in iniLibraryList)
        {
          // Libraries whose folder is missing or that duplicate an earlier entry are silently
          // skipped by AddLibraryToTreeView.
          AddLibraryToTreeView(lib);
        }
        // Selecting the first root raises SelectedItemChanged, which fills the block list on
        // startup.
        if (this.treeview_Folders.Items.Count > 0)
        {
          (this.treeview_Folders.Items[0] as TreeViewItem).IsSelected = true;
        }
      }
      //Init thumbnail
      ImgWidth = imageSizeSlider.Value;
      // Thumbnail size is seeded from the slider's initial value, and the slider handler keeps it
      // in step afterwards.
      ImgHeight = imageSizeSlider.Value * imageRatioHeight;
    }

    public bool AddLibraryToTreeView(Library lib)
    {
      // Returns false without changes when the folder is missing or an equal library is already a
      // root node.
      if(lib.IsDirectoryExist() && !IsLibraryExistInTreeView(lib))
      {
        DirectoryInfo dirInfo = lib.GetPathAsDirInfo();
        TreeViewItem item = new TreeViewItem();
        item.Tag = lib;
        // Header is the library name followed by the counter text Helper builds from the folder's
        // DWG files.
        item.Header = lib.Name + Helper.BuildTreeNodeBlockCounter(dirInfo, filesOfType);
        // The "*" placeholder only makes WPF show an expander; treeview_Folders_Expanded clears it
        // before loading the real subfolders.
        if (IsSubDirExist(dirInfo))
          item.Items.Add("*");
        treeview_Folders.Items.Add(item);
        CurrentEditedLibrary = item;
        return true;
      }
      return false;
    }
    private bool IsSubDirExist(DirectoryInfo dirInfo)
    {
      int dirCounter = dirInfo.GetDirectories().Count();
      if (dirCounter > 0)
        return true;
      return false;
    }
    public bool EditLibraryInTreeView(Library lib)
    {
      // Unlike AddLibraryToTreeView there is no duplicate check, so an equal library still gets a
      // new node at the end; EditLibrary_Click removes the old selected node once the dialog
      // returns true.
      if (lib.IsDirectoryExist() )
      {
        DirectoryInfo dirInfo = lib.GetPathAsDirInfo();
        TreeViewItem item = new TreeViewItem();
        item.Tag = lib;
        item.Header = lib.Name + Helper.BuildTreeNodeBlockCounter(dirInfo, filesOfType);
        if (IsSubDirExist(dirInfo))
          item.Items.Add("*");
        treeview_Folders.Items.Add(item);
        CurrentEditedLibrary = item;
        return true;
      }
      return false;
    }

    public bool IsLibraryExistInTreeView(Library lib)
    {
      // Only root nodes are compared, using Library.Equals against each node's Tag.
      foreach (TreeViewItem item in this.treeview_Folders.Items)
      {
        if (lib.Equals(item.Tag as Library))
        {
          return true;
        }
      }
      return false;
    }
    public bool SelectLibraryByPathInTreeView(string libPath)
    {
      foreach (TreeViewItem item in this.treeview_Folders.Items)
      {
        Library lib = item.Tag as Library;
        // Case-insensitive comparison, so "C:\Lib" matches "c:\lib"; the first match is selected
        // and expanded.
        if (String.Compare(lib.Path, libPath,true)==0)
        {
          item.IsSelected = true;
          if(!item.IsExpanded)
           item.IsExpanded = true;
          return true;
        }
      }
      return false;
    }
    private Library GetLibFromINI(string path,int type)
    {
      FileInfo file = new FileInfo(path);
      if (file.Exists)
      {
        List<Library> libList = Helper.ReadINI(path, type);
        // Zero or several entries both give null, so the subfolder then inherits its parent's
        // settings.
        if (libList.Count == 1)
        {
          return libList[0]; //Get Library From SubDir or empty;
        }
      }
      return null;
    }
    private void FillListView(DirectoryInfo dirInfo,Library lib)
    {
      // Thumbnail failures are collected while looping and reported in one message box after all
      // files are processed.
      bool isErrorAtThumbnail = false;
      string thumbnailErrorLog = "Thumbnail read errors:" + System.Environment.NewLine;
      string path = dirInfo.FullName;
      List<DwgBlock> items = new List<DwgBlock>();
      // Only files directly in the folder are listed; subfolders appear as tree nodes instead.
      foreach (string filename in System.IO.Directory.EnumerateFiles(path, "*.dwg", System.IO.SearchOption.TopDirectoryOnly))
      {
        FileInfo fileInfo = new FileInfo(filename);
        string fileExtension = fileInfo.Extension.ToString();
        // Removes the extension from the name, e.g. "Valve.dwg" with extension ".dwg" becomes
        // "Valve".
        string name = fileInfo.Name.Substring(0, (fileInfo.Name.Length - fileExtension.Length));
        DwgBlock item = new DwgBlock(name, fileInfo.FullName);

        //Initialize Style
        item.Colour = lib.Colour;
        item.Layer = lib.Layer;

        try
        {
          // Tries the first reader, then the second, then the bundled error picture, so a drawing
          // without a readable preview still shows an image.
          System.Drawing.Image img = Helper.GetDWGthumbnail(fileInfo.FullName);
          if (img == null)
            img = Helper.GetDWGthumbnail2(fileInfo.FullName);
          if (img == null)
            img = Utils.Resources.error;
          if (img != null)
          {
            item.Image = (System.Drawing.Bitmap)img;
            item.ImageB = Utils.BitmapExtensions.ToImageSource((System.Drawing.Bitmap)img);
          }
        }
        catch (System.Exception)
        {
          if (!isErrorAtThumbnail)
            isErrorAtThumbnail = true;
          thumbnailErrorLog += fileInfo.FullName + System.Environment.NewLine;
        }
        // The block is added even when reading its thumbnail threw, in which case it has no image.
        items.Add(item);
      }
      if(isErrorAtThumbnail)
        MessageBox.Show(thumbnailErrorLog);
      // Replaced on every refill, so the filter always works on the library being shown.
      _cashList = items;//Cash List
      lstw.ItemsSource = items;
    }
        
    #region AddLibraryClick
    private void AddLibrary_Click(object sender, RoutedEventArgs e)
    {
      // The dialog receives this control and a mode flag; the modal ShowDialog call blocks until
      // it closes.
      AddLibraryDLG dlg = new AddLibraryDLG(this, Helper.CreateOrEditLib.CreateNewRootLibrary);
      dlg.ShowDialog();
      dlg.Close();
    }
    #endregion

    #region EditLibraryClick
    private void EditLibrary_Click(object sender, RoutedEventArgs e)
    {
      TreeViewItem selectedTreeViewItem = treeview_Folders.SelectedItem as TreeViewItem;
      if (selectedTreeViewItem == null || treeview_Folders.SelectedItem.GetType() != typeof(TreeViewItem))
      {
        MessageBox.Show("Select library to edit.");
        return;
      }
      // The parent's type tells root libraries, held directly by the TreeView, from sub-libraries
      // held by another TreeViewItem.
      if (selectedTreeViewItem.Parent.GetType() == typeof(TreeView))
      {
        AddLibraryDLG dlg = new AddLibraryDLG(this, Helper.CreateOrEditLib.EditExistingRootLibrary);
        dlg.ShowDialog();
        if (dlg.DialogResult == true )
        {
          // After a successful edit the new node is the one held in CurrentEditedLibrary; the old
          // node is removed, the list is refilled from the new library and the new node is
          // selected.
          Library lib = CurrentEditedLibrary.Tag as Library;
          this.treeview_Folders.Items.Remove(selectedTreeViewItem);
          FillListView(lib.GetPathAsDirInfo(), lib);
          selectedTreeViewItem = CurrentEditedLibrary;
        }
        if (selectedTreeViewItem != null)
          selectedTreeViewItem.IsSelected = true;
        dlg.Close();
      }
      else if (selectedTreeViewItem.Parent.GetType() == typeof(TreeViewItem))
      {
        AddLibraryDLG dlg = new AddLibraryDLG(this, Helper.CreateOrEditLib.EditExistingSubLibrary);
        dlg.ShowDialog();
        if (dlg.DialogResult == true)
        {
          // Sub-library nodes are not replaced; the list is simply reread from the node's Tag.
          Library lib = selectedTreeViewItem.Tag as Library;
          FillListView(lib.GetPathAsDirInfo(), lib);
        }
        selectedTreeViewItem.IsSelected = true;
        dlg.Close();
      }
    }
    #endregion
    private void MoveUPLibrary_Click(object sender, RoutedEventArgs e)
    {
    }

    private void MoveDownLibrary_Click(object sender, RoutedEventArgs e)
    {
    }

    #region RemoveLibrary 
    private void RemoveLibrary_Click(object sender, RoutedEventArgs e)
    {
      TreeViewItem selectedTreeViewItem = treeview_Folders.SelectedItem as TreeViewItem;
      // Only root nodes can be removed; the entry is deleted from the main INI before the node
      // leaves the tree.
      if (selectedTreeViewItem != null && selectedTreeViewItem.Parent.GetType() == typeof(TreeView))
      {
        string path = System.IO.Path.Combine(assemblyDir.FullName, mainINIname);
        Library lib = selectedTreeViewItem.Tag as Library;
        Helper.RemoveLibraryFromINI(lib, path);
        treeview_Folders.Items.Remove(selectedTreeViewItem);
      }
      else
      {
        MessageBox.Show("Only root library can be removed.");
      }
    }
    #endregion

    #region LoadedItems
    private void treeview_Folders_Expanded(object sender, RoutedEventArgs e)
    {
      // Expanded bubbles up from nested items, so OriginalSource is used to get the node that was
      // actually expanded.
      TreeViewItem item = (TreeViewItem)e.OriginalSource;
      // Clearing removes the placeholder and any children from an earlier expansion, so each
      // expansion rebuilds the subfolders from disk.
      item.Items.Clear(); //Clear "Empty" item
      AddSubItemsToTreeView(item);
    }
    private void AddSubItemsToTreeView(TreeViewItem expandedItem)
    {
      Library lib = expandedItem.Tag as Library;
      try
      {
        // An exception from any subfolder ends the loop, so folders after it are not added; the
        // message is shown once.
        foreach (DirectoryInfo subDir in lib.GetPathAsDirInfo().GetDirectories())
        {
          Library subLib = GetLibFromINI(Path.Combine(subDir.FullName, subINIname),1);
          // This instance is always replaced by one of the two branches below.
          Library newSubDirLib = new Library();
          if (subLib == null)
          {
            // A subfolder without its own single-entry INI copies the parent library and then
            // takes the folder's path and name, with status "0".
            newSubDirLib = new Library(lib) ;
            newSubDirLib.Path = subDir.FullName;
            newSubDirLib.Name = subDir.Name;
            newSubDirLib.Status = "0";
          }
          else
          {
            newSubDirLib = new Library(subLib);
          }
          TreeViewItem newItem = new TreeViewItem();
          newItem.Tag = newSubDirLib;
          newItem.Header = newSubDirLib.Name +Helper.BuildTreeNodeBlockCounter(newSubDirLib.GetPathAsDirInfo(),filesOfType);
          if(IsSubDirExist(subDir))
            newItem.Items.Add("*");
          expandedItem.Items.Add(newItem);
        }
      }
      catch (System.Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }
    private void treeview_Folders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      if (this.treeview_Folders.Items.Count > 0)
      {
        TreeViewItem tr = this.treeview_Folders.SelectedItem as TreeViewItem;
        if (tr == null)
          return;
        Library libObj = (tr.Tag as Library);
        // A fresh DirectoryInfo is built here rather than the library's cached one.
        DirectoryInfo dirInfo = new DirectoryInfo(libObj.Path);
        if (!libObj.IsDirectoryExist())
        {
          MessageBox.Show("Wrong library path");
          return;
        }
        FillListView(dirInfo, libObj);
        // With an empty filter, UpdateListByFilter reloads the selected folder once more and shows
        // the new cache.
        UpdateListByFilter();
      }
      else
      {
        // An empty tree leaves nothing to show, so the list is bound to an empty collection.
        List<DwgBlock> items = new List<DwgBlock>();
        lstw.ItemsSource = items;
      }
    }
    private void treeview_Folders_Selected(object sender, RoutedEventArgs e)
    {
    }
    #endregion

    private void lstw_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ListView listw = sender as ListView;
      DwgBlock itemTemp = listw.SelectedItem as DwgBlock;
      if (itemTemp != null)
        currGlobalItem = itemTemp;
      else
        return;
      try
      {
          // Values are stored before the command is sent because GetDWXNargs reads them when the
          // command runs.
          pathArg = itemTemp.FilePath;
          layerArg = itemTemp.Layer;
          colorTypeArg = itemTemp.ColoureType.ToString();

          //If has combined color (bycoloreidname+RGB)
          string[] separators = { ":::" };
          // Colour is split on ":::" dropping empty parts; for colour type "2", "A:::B:::C"
          // becomes "A:::C", otherwise only "A" is kept. An exception here also lands in the catch
          // below.
          string[] names = itemTemp.Colour.Split(separators, StringSplitOptions.RemoveEmptyEntries);
          if (colorTypeArg == "2")//if is colorselfidname
          {
            colorArg = names[0] +":::"+ names[2]; //idname+RGB
          }
          else
            colorArg = names[0];
          
          string str = string.Empty;
          // The trailing space acts as Enter on the AutoCAD command line, so dwgxn starts straight
          // away.
          str += "dwgxn ";
          // Arguments: do not activate the document, do not wrap up an inactive document, and do
          // not echo the command.
          autoCADeditor.Document.SendStringToExecute(str, false, false, false);
      }
      catch (System.Exception ex)
      {
        autoCADeditor.WriteMessage("dwgxn command not found.");
        MessageBox.Show("dwgxn command not found,"+ex.Message);
      }
    }

    // Returns the arguments of the last double-clicked block to the LISP inserter
    [LispFunction("GetDWXNargs")]
    public ResultBuffer InsertBlockArguments(ResultBuffer buffer)
    {
      // The incoming buffer is ignored; until a block has been double-clicked the result is null,
      // which LISP sees as nil, otherwise four strings in the order path, layer, colour type,
      // colour.
      ResultBuffer rb = new ResultBuffer();
      if (currGlobalItem != null)
      {
        rb = new ResultBuffer(
                    new TypedValue((int)LispDataType.Text, pathArg),
                    new TypedValue((int)LispDataType.Text, layerArg),
                    new TypedValue((int)LispDataType.Text, colorTypeArg),
                    new TypedValue((int)LispDataType.Text, colorArg)
                    );
      }
      else
      {
        return null;
      }
      return rb;
    }

    private void DWGExplorerDialog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    #region Filtering
    //Clear filter
    private void btnClearFilter_Click(object sender, RoutedEventArgs e)
    {
      // Setting Text to empty raises TextChanged when it had content, which already resets the
      // filter; the selected library is then reloaded.
      tbFilter.Text = string.Empty;
      isActiveFilter = false;
      TreeViewItem selectedTreeItem = treeview_Folders.SelectedItem as TreeViewItem;
      if (selectedTreeItem == null)
        return;
      Library selectedLibrary = selectedTreeItem.Tag as Library;
      FillListView(selectedLibrary.GetPathAsDirInfo(),selectedLibrary);
    }

    //Text Land Filter
    private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The filter flag simply follows whether any text is present.
      if (tbFilter.Text.Length>0)
      {
        isActiveFilter = true;
      }
      else {
        isActiveFilter = false;
      }
      UpdateListByFilter();
    }

    private void UpdateListByFilter()
    {
      var cur = tbFilter.Text;
      // Non-empty text filters the cached list; empty text reloads the selected folder and shows
      // the full cache.
      if (cur.Length > 0 && isActiveFilter)//is filter hasn't empty string
      {
        FilterBlockList(cur);
      }
      else//By Default clear filter work
      {
        isActiveFilter = false;
        FillListViewBySelectedTreeNode();
        lstw.ItemsSource = _cashList;
      }
    }
    private void FilterBlockList(string filterTxt)
    {
      List<DwgBlock> items = new List<DwgBlock>();//Update;
      if (_cashList != null && _cashList.Count > 0) //if block list is not empty
      {
        foreach (DwgBlock block in _cashList)//Firstly fill cash list
        {
          // Case-sensitive substring match on the file name, so "Val" matches "Valve" but not
          // "valve".
          if (block.FileName.Contains(filterTxt))//if contains cur text
          {
            items.Add(block);
          }
        }
        // When the cache is null or empty the current list is left as it is.
        lstw.ItemsSource = items;//Update List
      }
    }
    private void FillListViewBySelectedTreeNode()
    {
      TreeViewItem selectedTreeItem = treeview_Folders.SelectedItem as TreeViewItem;
      // With no selected node the list is not touched.
      if (selectedTreeItem == null)
        return;
      Library selectedLibrary = selectedTreeItem.Tag as Library;
      FillListView(selectedLibrary.GetPathAsDirInfo(), selectedLibrary);
    }
    #endregion

    public string ChangePath2LispFormat(string path)
    {
      // Doubles every backslash for a LISP string literal, e.g. C:\a\b becomes C:\\a\\b.
      var inst = path.Replace("\\", "\\\\");
      return inst;
    }

    private void imageSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Width follows the slider and height is derived through the fixed ratio.
      ImgWidth = imageSizeSlider.Value;
      ImgHeight = imageSizeSlider.Value * imageRatioHeight;
    }

    private void btn_ZoomIn_Click(object sender, RoutedEventArgs e)
    {
      // Steps of 10; the slider itself keeps its value within its own minimum and maximum.
      imageSizeSlider.Value += 10;
    }

    private void btn_ZoomOut_Click(object sender, RoutedEventArgs e)
    {
      imageSizeSlider.Value -= 10;
    }
  }
}
