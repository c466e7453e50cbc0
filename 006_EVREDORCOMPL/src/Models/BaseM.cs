using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// This class helps to comunicate with the view.
    /// </summary>
    public abstract class BaseM : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// the dispatcher is panapoel to comunicate with ui.
        /// </summary>
        [JsonIgnore] protected Dispatcher dispatcher;

        /// <summary>
        /// Backing field for the explicit event accessors below, excluded from JSON.
        /// </summary>
        [JsonIgnore] private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged { add { _propertyChanged += value; } remove { _propertyChanged -= value; } }

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        public BaseM() { dispatcher = Dispatcher.CurrentDispatcher; }
        /// <summary>
        /// Use this overload when constructing off the UI thread. The parameterless one takes the
        /// dispatcher of whichever thread runs it.
        /// </summary>
        public BaseM(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        #endregion

        #region Implementation of interfaces
        protected virtual void Notify([CallerMemberName]string propertyName = "")
        {
            // Copied to a local so a handler removed on another thread after the null check cannot
            // cause a NullReferenceException.
            PropertyChangedEventHandler handler = _propertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Calls are compiled out unless the symbol "Debug" is defined. The name is case-sensitive.
        /// </summary>
        [Conditional("Debug")]
        protected void ConfirmOnUIThread() { }

        [Conditional("Debug")]
        private void ConfirmOnUIThread(string message) { }

        /// <summary>
        /// invoke the action on ui thread.
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        private async Task UIAsync(Action act) { await dispatcher.InvokeAsync(() => { act(); }); }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        [JsonIgnore] private bool _disposed = false;

        // Instantiate a SafeHandle instance. make it dispose at the end.
        private SafeHandle _safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

        /// <summary>
        /// Overrides release their own resources and then call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (_disposed) return;

            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Dispose managed resources.
                _safeHandle.Dispose();
            }

            _disposed = true;
        }
        #endregion
    }
}
