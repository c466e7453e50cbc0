using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using SyroVel.Utils;


#pragma warning disable CS0067

namespace SyroVel.PL.Models
{
    /// <summary>
    /// Base model that raises PropertyChanged and disposes the handle it may hold.
    /// </summary>
    public class BaseM : SyroVel.Core.MVVM.BaseM
    {
        protected Dispatcher dispatcher;
        private PropertyChangedEventHandler propertyChangedEvent;
        private bool disposed;
        private SafeHandle handle;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChangedEvent += value; }
            remove { propertyChangedEvent -= value; }
        }

        public BaseM()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public BaseM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// When called off the dispatcher's thread, the events are raised through the dispatcher;
        /// otherwise they are raised directly: this class's own and the base's, which is the
        /// INotifyPropertyChanged event that bindings listen to.
        /// </summary>
        protected virtual void Notify([CallerMemberName] string propertyName = "")
        {
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.InvokeAsync(() => Notify(propertyName));
                return;
            }

            this.propertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            base.Notify(propertyName);
        }

        /// <summary>
        /// The symbol "Debug" is case-sensitive and differs from the usual "DEBUG", so these calls
        /// are compiled away unless "Debug" itself is defined.
        /// </summary>
        [Conditional("Debug")]
        protected void ConfirmOnUIThread()
        {
        }

        /// <summary>
        /// Confirms if the supplied property name is a valid public, instance property on this object.
        /// </summary>
        /// <param name="propertyName">The property to check.</param>
        [Conditional("Debug")]
        private void ConfirmPropertyName(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                Debug.Assert(TypeDescriptor.GetProperties(this)[propertyName] != null);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Optional protected method that can be overridden in subclasses
        /// to dispose of additional, external native or managed resources.
        /// </summary>
        /// <param name="disposing">Set to true if this was called explicitly and is disposing, false if called
        /// by the Finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // If this was directly called and we have native resources, dispose of them
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.handle != null) // avoid locking if nothing to do
                    {
                        if (!this.handle.IsClosed)
                        {
                            this.handle.Dispose();
                        }
                    }
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs act through the dispatcher when one is set, otherwise directly on the caller's
        /// thread.
        /// </summary>
        private async Task UIThreadAction(Action act)
        {
            if (dispatcher != null)
            {
                await dispatcher.InvokeAsync(() => act());
            }
            else
            {
                act();
            }
        }
    }
}
