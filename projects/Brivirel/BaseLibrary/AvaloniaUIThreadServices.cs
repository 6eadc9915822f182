using Avalonia.Threading;

namespace BaseLibrary;

/// <summary>
/// Runs work on Avalonia's UI thread; work asked for from the UI thread itself runs at once.
/// </summary>
public class AvaloniaUIThreadServices : IUIThreadServices
{
    public bool IsOnUIThread => Dispatcher.UIThread.CheckAccess();

    public void RunOnUIThread(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Invoke(action);
    }

    public T RunOnUIThread<T>(Func<T> function)
        => Dispatcher.UIThread.CheckAccess() ? function() : Dispatcher.UIThread.Invoke(function);

    public Task RunOnUIThreadAsync(Action action) => RunOnUIThreadAsync<object?>(() => { action(); return null; });

    /// <summary>On the UI thread the function runs at once; its exception comes back in the task either way.</summary>
    public Task<T> RunOnUIThreadAsync<T>(Func<T> function)
    {
        if (!Dispatcher.UIThread.CheckAccess())
            return Dispatcher.UIThread.InvokeAsync(function).GetTask();
        try
        {
            return Task.FromResult(function());
        }
        catch (System.Exception ex)
        {
            return Task.FromException<T>(ex);
        }
    }
}
