using System;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;


namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// VM Base class
    /// Includes only implementation of INotifyPropertyChanged
    /// </summary>
    public abstract class __BaseVM: INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Dispatcher of WPF app UI  thread 
        /// </summary>
        private Dispatcher _CoreDispatcher;
        /// <summary>
        /// Must be set before NotifyAsync is used. The parameterless constructor leaves it null,
        /// and UIThreadAction then throws NullReferenceException.
        /// </summary>
        public Dispatcher CoreDispatcher
        {
            get => _CoreDispatcher;
            set
            {
                _CoreDispatcher = value;
            }   
        }

        public __BaseVM()
        { }
        public __BaseVM(Dispatcher dispacher)
        {
            _CoreDispatcher = dispacher;
        }

        /// <summary>
        /// Event for INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        #region NotifyPropertyChanged implemetation

        /// <summary>
        /// PropertyChanged event launcher
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Non-Async PropertyChanged event launcher attribute enabled
        /// If no attribute, PropertyName takes CallerMemberName
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void Notify([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Async PropertyChanged event launcher + UI thread invoke attribute enabled 
        /// If no attribute, PropertyName takes CallerMemberName
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual async void NotifyAsync([CallerMemberName] string propertyName = "")
        {
            await UIThreadAction(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>
        /// Action invoker to WPF UI thread.
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        private async Task UIThreadAction(Action act)
        {
            // InvokeAsync queues the action on the dispatcher's thread, so handlers run on the UI
            // thread, not the caller's.
            await _CoreDispatcher.InvokeAsync(() => act());

        }
        #endregion

        #region IDispose interface implementation
        /// <summary>
        /// To detect redundant calls.
        /// </summary>
        private bool disposed = false;

        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) frees managed state, and SuppressFinalize keeps the finalizer from
            // repeating it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Later Dispose calls return here, so disposing twice is harmless.
            if (disposed)
                return;

            // When disposing is false, the managed handle is not touched.
            if (disposing)
            {
                handle.Dispose();
            }

            disposed = true;
        }
        #endregion
    }
}
