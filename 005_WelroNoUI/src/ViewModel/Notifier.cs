/*
 * Outer class with no members of its own, holding the abstract Notifier2 that raises
 * PropertyChanged for derived classes.
 */
using System;
using System.ComponentModel;

namespace WelroNo.UI.ViewModel
{
  public class Notifier
  {
    #region Event

    [Serializable]
    public abstract class Notifier2 : INotifyPropertyChanged
    {
      /// <summary>
      /// The field target keeps the event's subscribers out of binary serialization, so serializing
      /// a derived object does not try to serialize its listeners.
      /// </summary>
      [field: NonSerialized]
      public event PropertyChangedEventHandler PropertyChanged;

      protected virtual void OnPropertyChanged(string propertyName)
      {
        if (PropertyChanged != null)
        {
          var propertyChangedArgs = new PropertyChangedEventArgs(propertyName);
          this.PropertyChanged(this, propertyChangedArgs);
        }
      }
    }
    #endregion
  }
}
