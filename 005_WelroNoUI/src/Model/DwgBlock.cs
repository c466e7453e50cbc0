/*
 * Bindable model for one DWG file shown in the block list, holding its name, path, layer, colour
 * type, last chosen colour and thumbnail. Every setter raises PropertyChanged only when the new
 * value differs from the stored one. The thumbnail is kept twice, as a GDI Bitmap and as a WPF
 * ImageSource.
 */
using System.ComponentModel;
using System.Windows.Media;
using System.Drawing;
using Db = Autodesk.AutoCAD.DatabaseServices;
using Geo = Autodesk.AutoCAD.Geometry;
using WelroNo.Utils;
using System.Xml.Serialization;
using Colors = Autodesk.AutoCAD.Colors;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using static WelroNo.Utils.Helper;

namespace WelroNo.UI.Model
{
  public partial class DwgBlock : INotifyPropertyChanged
  {
    /// <summary>
    /// Empty constructor for serialization
    /// </summary>
    public DwgBlock()
    {

    }

    private string fileName;
    private string filePath;
    private string layer;
    /// <summary>
    /// Starts at 0; the explorer dialog passes this value to LISP as text, and the value 2 makes it
    /// send a combined colour string instead of a single name.
    /// </summary>
    private byte _selfColouredType = 0;
    private int lastselectedcolor;

    private Bitmap image;
    /// <summary>
    /// Both image properties are excluded from XML serialization; the explorer rebuilds them from
    /// the drawing file each time it fills the list.
    /// </summary>
    [XmlIgnore]
    public ImageSource ImageB { get; set; }

    public string FileName
    {
      get
      {
        return fileName;
      }
      set
      {
        // String == compares by value, so assigning the same text again raises no notification.
        if (value == fileName)
          return;
        fileName = value;
        OnPropertyChanged("FileName");
      }
    }


    public int LastSelectedColor
    {
      get
      {
        return lastselectedcolor;
      }
      set
      {
        if (value == lastselectedcolor)
          return;
        lastselectedcolor = value;
        OnPropertyChanged("LastSelectedColor");
      }
    }
    public string FilePath
    {
      get
      {
        return filePath;
      }
      set
      {
        if (value == filePath)
          return;
        filePath = value;
        OnPropertyChanged("FilePath");
      }
    }

    public string Layer
    {
      get
      {
        return layer;
      }
      set
      {
        if (value == layer)
          return;
        layer = value;
        OnPropertyChanged("Layer");
      }
    }
    [XmlIgnore]
    public Bitmap Image
    {
      get
      {
        return image;
      }
      set
      {
        // Bitmap is compared by reference, so a different Bitmap with identical pixels still
        // counts as a change.
        if (value == image)
          return;
        image = value;
        OnPropertyChanged("Image");
      }
    }

    public byte ColoureType //Coloureself
    {
      get
      {
        return _selfColouredType;
      }
      set
      {
        if (value == _selfColouredType)
          return;
        _selfColouredType = value;
        OnPropertyChanged("ColoureType");
      }
    }
    #region INotifyProperty

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the delegate to a local means a handler removed between the null check and the
      // call cannot cause a null invocation.
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null)
      {
        var e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }
    #endregion

  }
}
