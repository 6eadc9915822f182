namespace BaseLibrary;

/// <summary>
/// Runs work on the UI thread, from any thread.
/// </summary>
public interface IUIThreadServices
{
    /// <summary>Whether the calling thread is the UI thread.</summary>
    bool IsOnUIThread { get; }
    /// <summary>Runs the action on the UI thread and waits for it.</summary>
    void RunOnUIThread(Action action);
    /// <summary>Runs the function on the UI thread and returns its value.</summary>
    T RunOnUIThread<T>(Func<T> function);
    Task RunOnUIThreadAsync(Action action);
    Task<T> RunOnUIThreadAsync<T>(Func<T> function);
}
