/*
 * Generic presenter base holding a fixed view reference and a name, with its own PropertyChanged
 * event and a Dispose that only calls the virtual OnDispose hook. Derived classes override
 * OnDispose for cleanup and call OnPropertyChanged to notify bindings.
 */
using System;
using System.ComponentModel;

namespace WelroNo.UI.ViewModel
{
  /// <summary>
  /// View-Model Style
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class PresenterBase<T> : Notifier, INotifyPropertyChanged, IDisposable
  {
    #region Private Members
    private readonly T _view;
    private string _name;

    #endregion

    #region Constructors

    public PresenterBase(T view)
    {
      _view = view;
    }

    public PresenterBase(T view, string name)
    {
      _view = view;
      _name = name;
    }
    #endregion

    #region Public Properties
    public T View
    {
      get { return _view; }
    }

    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        // No equality check here, so every assignment raises PropertyChanged even when the name is
        // unchanged.
        _name = value;
        OnPropertyChanged("Name");
      }
    }
    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        var e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
      OnDispose();
    }

    protected virtual void OnDispose()
    { }

    #endregion

    #region INotifyPropertyChanged Type Safe Implementation

    /// <summary>
    /// Calls to this method are removed in builds without the DEBUG symbol; the name is checked
    /// against the object's TypeDescriptor properties.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName)
    {
      if (TypeDescriptor.GetProperties(this)[propertyName] == null)
      {
        var msg = "Invalid property name: " + propertyName;

        // Throws only when ThrowOnInvalidPropertyName is true; otherwise an unknown name passes
        // without effect.
        if (this.ThrowOnInvalidPropertyName)
          throw new Exception(msg);
      }
    }

    /// <summary>
    /// Nothing in this class assigns it, so it stays false unless a derived class overrides the
    /// getter.
    /// </summary>
    protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
    #endregion
  }
}
