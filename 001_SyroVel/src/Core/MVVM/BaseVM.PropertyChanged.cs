/*
 * Part of the view-model base that declares its own PropertyChanged event, hiding the inherited
 * one, and holds the dialog host the view model is shown in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SyroVel.PL;

namespace SyroVel.Core.MVVM
{
    public partial class BaseVM : ViewModelBase, INotifyPropertyChanged
    {
        public new event PropertyChangedEventHandler? PropertyChanged;

        protected new virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected new virtual void Notify([CallerMemberName] string propertyName = "") {
            if (PropertyChanged != null) {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        private IDialogHost? _hostView;

        public IDialogHost? HostView {
            get => _hostView;
            set {
                // SetProperty notifies the inherited event when the value changes; the next call
                // raises the event declared here on every assignment.
                SetProperty(ref _hostView, value);
                OnPropertyChanged(nameof(HostView));
            }
        }
    }
}
