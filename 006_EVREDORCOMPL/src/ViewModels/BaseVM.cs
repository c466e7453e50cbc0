/*
 * Provides an abstract view-model base that raises PropertyChanged notifications and implements
 * the dispose pattern. Subscriptions are kept in one delegate field that is updated with lock-free
 * compare-and-swap loops. Derived classes raise the event through OnPropertyChanged or Notify,
 * which both read that field. Dispose releases an owned handle once and marks the object disposed.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;

namespace EVREDOR.COM.PL.ViewModels
{
    public abstract class BaseVM : INotifyPropertyChanged, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PropertyChangedEventHandler propertyChangedEventHandler;
        bool isDisposed;
        readonly SafeHandle safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Retries until no other thread has replaced the delegate between the read and
                // CompareExchange; on a mismatch, CompareExchange returns the newer value, which
                // seeds the next attempt.
                PropertyChangedEventHandler currentViewModelChangedHandler = propertyChangedEventHandler;
                PropertyChangedEventHandler expectedValue;
                do
                {
                    expectedValue = currentViewModelChangedHandler;
                    PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)Delegate.Combine(expectedValue, value);
                    currentViewModelChangedHandler = Interlocked.CompareExchange(ref propertyChangedEventHandler, newValue, expectedValue);
                }
                while (currentViewModelChangedHandler != expectedValue);
            }
            remove
            {
                PropertyChangedEventHandler currentViewModelChangedHandler = propertyChangedEventHandler;
                PropertyChangedEventHandler expectedValue;
                do
                {
                    expectedValue = currentViewModelChangedHandler;
                    // Uses the same loop as add; Delegate.Remove returns the current list
                    // unchanged when the handler was never subscribed, so the exchange still
                    // succeeds.
                    PropertyChangedEventHandler newValue = (PropertyChangedEventHandler)Delegate.Remove(expectedValue, value);
                    currentViewModelChangedHandler = Interlocked.CompareExchange(ref propertyChangedEventHandler, newValue, expectedValue);
                }
                while (currentViewModelChangedHandler != expectedValue);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.propertyChangedEventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///    Notifies about property changes
        /// </summary>
        protected virtual void Notify([CallerMemberName] string propertyName="")
        {
            // Copying the field to a local means a concurrent unsubscribe cannot null the delegate
            // between the check and the call; the name defaults to the calling member.
            PropertyChangedEventHandler handler = propertyChangedEventHandler;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #region IDisposable

        public void Dispose()
        {


            Dispose(true);
            GC.SuppressFinalize(this);


        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the handle is disposed at most once.
            if (isDisposed)
                return;

            if (disposing)
            {

                safeHandle.Dispose();
            }



            isDisposed = true;
        }

        #endregion

    }
}
