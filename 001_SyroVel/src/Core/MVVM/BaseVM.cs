/*
 * Raises property-change notifications for view models, either directly through Notify or
 * marshalled onto a WPF Dispatcher through NotifyAsync, and provides guarded disposal. The
 * dispatcher comes from the constructor or from CoreDispatcher, and NotifyAsync needs one of them
 * to be set first.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace SyroVel.Core.MVVM;

// ・BaseVMクラスでは、PropertyChangedEventHandlerの定義やDisposable実装を行っています。
// ・async/awaitを利用することで、非同期処理を実行してもUIスレッド自体がブロックされません。
// INotifyPropertyChanged: ViewModel側でプロパティを変更したときにViewへ変更通知を行うためのインターフェース
// IDisposable: クラスが終了時に行う後片付け処理をカプセル化するインターフェース
public abstract partial class BaseVM : INotifyPropertyChanged, IDisposable
{
    private Dispatcher? _dispatcher;
    public Dispatcher? CoreDispatcher
    {
        get => _dispatcher;
        // Raises a notification only when a different dispatcher instance is assigned.
        set { if (_dispatcher != value) { _dispatcher = value; Notify(); } }
    }

    /// <summary>
    /// Because this is async void, callers cannot await the notification or catch its exceptions.
    /// Nothing is queued when there are no PropertyChanged subscribers.
    /// </summary>
    protected virtual async void NotifyAsync([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            await Dispatecher(() => PropertyChanged!(this, new PropertyChangedEventArgs(propertyName)));
        }
    }

    private async Task Dispatecher(Action act)
    {
        // If no dispatcher was given to the constructor or CoreDispatcher, any NotifyAsync call
        // that has subscribers ends here with an exception.
        if (this._dispatcher == null) throw new Exception("VMにDispatcherが設定されていません");
        await this._dispatcher.InvokeAsync(act);
    }

    public BaseVM(){}

    public BaseVM(Dispatcher dispacher)
    {
        this._dispatcher = dispacher;
    }

    private SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);

    private bool _disposedValue;

    protected override void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing after the first one.
        if (this._disposedValue) return;

        // The handle is released only on an explicit dispose (disposing true), not on the
        // finalizer path.
        if (disposing)
        {
            this._handle.Dispose();
        }

        this._disposedValue = true;
    }
}
