/*
 * Runs callbacks synchronously on the WPF application's dispatcher thread; the async form returns
 * the callback's own Task, so callers can await it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using LenovoLegionToolkit.Lib.Utils;

namespace LenovoLegionToolkit.WPF.Utils;

public class MainThreadDispatcher : IMainThreadDispatcher
{
    public void Dispatch(Action callback)
    {
        Application.Current.Dispatcher.Invoke(callback);
    }

    public Task DispatchAsync(Func<Task> callback)
    {
        return Application.Current.Dispatcher.Invoke(callback);
    }
}
