/*
 * Describes one library folder: its path, display name, status flag and the layer and colour given
 * to blocks inserted from it. Init and Init2 fill all fields at once, Init2 also setting the
 * status. Folder queries go through Helper, and the DirectoryInfo for the path is created on first
 * request and reused afterwards.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Colors = Autodesk.AutoCAD.Colors;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using WelroNo.Utils;
using Autodesk.AutoCAD.Colors;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace WelroNo.UI.Model
{
  /// <summary>
  /// Represents a library folder. Equality is by path or name; Path, Name and Layer are validated.
  /// </summary>
  public partial class Library : IDataErrorInfo
  {
    private string _path;
    private string _name;
    /// <summary>
    /// New instances start at "1"; the explorer sets "0" on subfolder libraries that have no INI
    /// file of their own.
    /// </summary>
    private string _status = "1";//0 - default; 1 sublib;
    //Styling
    private string _layer;
    private string _colour;
    /// <summary>
    /// Public cache behind GetPathAsDirInfo, kept out of XML output.
    /// </summary>
    [XmlIgnore]
    public DirectoryInfo dirInfo = null;


    public Library()
    {

    }
    public void Init(string libPath, string libName, string libLayer, string libColour)
    {
      _path = libPath;
      _name = libName;
      //Styling
      Layer = libLayer;
      Colour = libColour;
    }
    public void Init2(string libPath, string libName, string libLayer, string libColour, string libStatus)
    {
      _path = libPath;
      _name = libName;
      //Styling
      Layer = libLayer;
      Colour = libColour;
      //Status
      _status = libStatus;
    }
    public string Path { get { return _path; } set { _path = value; } }
    public string Name { get { return _name; } set { _name = value; } }
    public string Status { get { return _status; } set { _status = value; } }
    public string Layer { get { return _layer; } set { _layer = value; } }
    public string Colour { get {return _colour; } set { _colour = value; } }

    public DirectoryInfo GetPathAsDirInfo()
    {
      // The cached object reflects the path at the first call; assigning Path later does not
      // replace it.
      if (dirInfo == null)
        return this.dirInfo = new DirectoryInfo(this._path);
      else
        return dirInfo;
    }  
    public bool HasChildren()
    {
      if (IsDirectoryExist())
        return this.GetPathAsDirInfo().GetDirectories().Count() > 0;
      return false;
    }
    public bool IsDirectoryExist()
    {
      return Helper.IsDirectoryExist(this.Path);
    }
    public bool IsFileExist()
    {
      return Helper.IsFileExist(this.Path);
    }

    //Validation
    #region validation
    string ValidateProperty(object value, string errorMessage)
    {
      // Strings fail when null or empty, any other value only when null; a null result means the
      // value is valid.
      if (value is string)
        return String.IsNullOrEmpty(value as string) ? errorMessage : null;
      else
        return value == null ? errorMessage : null;
    }
    #endregion
  }
}
