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
  /// Represents a library folder. Equality is by path alone, and only Path and Name are validated.
  /// </summary>
  public class Library : IDataErrorInfo
  {
    private string _path;
    private string _name;
    private string _status = "1";//0 - default; 1 sublib;
    //Styling
    private string _layer;
    private string _colour;
    [XmlIgnore]
    public DirectoryInfo dirInfo = null;


    public Library()
    {

    }
    /// <summary>
    /// Copies only Layer and Colour. Path and Name stay null and Status stays "1" until the caller
    /// sets them.
    /// </summary>
    public Library(Library previosLib)
    {
      //Inheritance
      Layer = previosLib.Layer;
      Colour = previosLib.Colour;
    }
    public void Init(string libPath, string libName, string libLayer, string libColour)
    {
      _path = libPath;
      _name = libName;
      //Styling
      Layer = libLayer;
      Colour = libColour;
    }
    /// <summary>
    /// Same as Init, but it also sets the status.
    /// </summary>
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

    /// <summary>
    /// The DirectoryInfo is created on the first call and cached. Later changes to Path do not
    /// reach it.
    /// </summary>
    public DirectoryInfo GetPathAsDirInfo()
    {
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

    #region Equals and GetHash are overridden
    /// <summary>
    /// Compares paths case-insensitively. A null Path on either side throws.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null || !(obj is Library))
        return false;
      else
        return this.Path.ToLower() == ((Library)obj).Path.ToLower();
    }
    public override int GetHashCode()
    {
      return Path.GetHashCode();
    }
    #endregion

    //Validation
    #region validation
    //Validation Error of libraryviewpr
    [XmlIgnore] //Not saving to ini like validationerrors
    public string Error {	get { return (this as IDataErrorInfo)["Path"];	} }

    /// <summary>
    /// Returns null for a valid or unknown property. Requerying commands after each check lets
    /// their CanExecute follow validation.
    /// </summary>
    public string this[string propertyName]
    {
      get
      {
        // The error message for the property with the given name.
        string error = null;

        switch (propertyName)
        {
          case "Path":
            error = this.ValidateProperty(Path, "The library path required. ");
            break;

          case "Name":
            error = this.ValidateProperty(Name, "The library name required. ");
         
            break;
          default:
            break;
        }

        CommandManager.InvalidateRequerySuggested();
        return error;
      }
    }

    /// <summary>
    /// A string fails when null or empty, and any other value fails only when null.
    /// </summary>
    string ValidateProperty(object value, string errorMessage)
    {
      if (value is string)
        return String.IsNullOrEmpty(value as string) ? errorMessage : null;
      else
        return value == null ? errorMessage : null;
    }
    #endregion
  }
}
