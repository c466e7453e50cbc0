/*
 * Wraps a Library for binding, passing Path, Name, Layer and Colour straight through to it and
 * raising PropertyChanged only when a value actually changes. Validation is handed to the wrapped
 * library's IDataErrorInfo implementation, and each per-property check also asks WPF to
 * re-evaluate command states.
 */
using WelroNo.UI.Model;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace WelroNo.UI.ViewModel
{
  public class LibraryViewModel : ViewModelBase, IDataErrorInfo
  {
    /// <summary>
    /// Edits write into the Library passed to the constructor, so the caller's object changes
    /// directly rather than a copy.
    /// </summary>
    private readonly Library _library;

    private bool _isSelected;
    private RelayCommand _saveCommand;

    public LibraryViewModel(Library library)
    {
      _library = library;
    }

    public string Path
    {
      get { return _library.Path; }
      set
      {
        if (value == _library.Path)
          return;
        _library.Path = value;
        OnPropertyChanged("Path");
      }
    }

    public string Name
    {
      get { return _library.Name; }
      set
      {
        if (value == _library.Name)
          return;
        _library.Name = value;
        OnPropertyChanged("Name");
      }
    }
    public string Layer
    {
      get { return _library.Layer; }
      set
      {
        if (value == _library.Layer)
          return;
        _library.Layer = value;
        OnPropertyChanged("Layer");
      }
    }
    public string Colour
    {
      get { return _library.Colour; }
      set
      {
        if (value == _library.Colour)
          return;
        _library.Colour = value;
        OnPropertyChanged("Colour");
      }
    }
    #region IDataErrorInfo Members

    //Validation Error of libraryviewpr
    public string Error {	get { return (_library as IDataErrorInfo).Error; } }


    //Validation Error of libraryview
    //property;
    public string this[string propertyName]
    {
      get
      {
        // The error message for the property with the given name.
        string error = null;
        // The cast reaches the library's IDataErrorInfo indexer even when it is implemented
        // explicitly.
        error = (_library as IDataErrorInfo)[propertyName];
        // Requerying after each check lets buttons bound to commands enable or disable as
        // validation errors appear or clear.
        CommandManager.InvalidateRequerySuggested();
        return error;
      }
    }
    #endregion
  }
}
