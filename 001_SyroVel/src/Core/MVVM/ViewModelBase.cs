using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroVel.Core.MVVM
{
    /// <summary>
    /// Dispose(bool) is the override point for subclasses that hold resources; Dispose calls it
    /// with true.
    /// </summary>
    public class ViewModelBase : ObservableObject, IDisposable
    {
        #region Dispose Pattern
        /// <summary>
        /// The dispose pattern in .NET is a design pattern that a type utilizes to dispose
        /// of unmanaged resources correctly. At its core, the dispose pattern enables the
        /// Dispose method to free unmanaged resources and optionally free managed resources.
        /// https://learn.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Suppressing finalization means a finalizer in a subclass will not run once Dispose has
        /// been called.
        /// </summary>
        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
        }
        #endregion
    }
}
