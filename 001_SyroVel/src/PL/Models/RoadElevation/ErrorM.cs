/*
 * Holds one error text as a bindable property; its setter passes the value through SetProperty and
 * then raises a notification for Message.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.RoadElevation;

/// <summary>
/// Model for error message
/// </summary>
public class ErrorM:BaseM
{
    #region private members
    private string _message;
    #endregion
    #region public members
    public string Message
    {
        get => _message;
        set
        {
            SetProperty(ref _message, value);
            OnPropertyChanged(nameof(Message));
        }
    }
    #endregion
}
