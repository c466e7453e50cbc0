/*
 * Base for view models: it holds a dispatcher, raises PropertyChanged through Notify, runs actions
 * on the dispatcher's thread, and follows the dispose pattern with a flag so cleanup happens once.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SyroVel.PL.Models
{
    public class __BaseM : INotifyPropertyChanged, IDisposable
    {
        protected Dispatcher? dispatcher;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A safe file handle to handle memory leaks in this The disposable object
        /// </summary>
        private readonly SafeHandle safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        private bool disposedValue;

        public __BaseM()
        {
            // Dispatcher.CurrentDispatcher belongs to the constructing thread, so constructing on
            // the UI thread binds to that thread's dispatcher.
            dispatcher = Dispatcher.CurrentDispatcher;
        }
        public __BaseM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
        /// <summary>
        /// When no name is passed, CallerMemberName supplies the caller's name, so a call from the
        /// TestString setter raises "TestString".
        /// </summary>
        protected virtual void Notify([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Calls to these methods are compiled away unless a symbol named Debug is defined.
        /// </summary>
        [Conditional("Debug")]
        protected void ConfirmOnUIThread()
        {
        }
        [Conditional("Debug")]
        private void Confirm_InUIThread([CallerMemberName] string a = null!)
        {
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (disposedValue) return;
            if (disposing)
            {
                // dispose the managed objects
                safeHandle?.Dispose();
            }

            // change the value to true.
            disposedValue = true;
        }

        /// <summary>
        /// Queues the action on the dispatcher's thread and completes once it has run there.
        /// </summary>
        private async Task InvokeAsync(Action as1)
        {
            await dispatcher!.InvokeAsync(() =>
            {
                as1();
            });
        }
    }
}
