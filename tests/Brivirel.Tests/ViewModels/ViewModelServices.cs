/*
 * Fills the static Locator container with what the view models resolve, so they can run without a
 * window. Each registration happens once per construction. The class works both as an xUnit class
 * fixture and as an object created directly inside a helper.
 */
using System.Reflection;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.LiveCharts;
using ElmeVex;
using EvroMex;
using SolteLin;

namespace Brivirel.Tests.ViewModels;

/// <summary>
/// The services the view models resolve from the container: the real ones where they need no window,
/// inert ones (every member returns its default) for dialogs, notifications, telemetry and the clipboard;
/// the user-interface thread is the test's own.
/// </summary>
public sealed class ViewModelServices
{
    public ViewModelServices()
    {
        var c = Locator.ConstantContainer;
        c.RegisterConstant(Inert<IDialogService>());
        c.RegisterConstant(Inert<IGOSNotification>());
        c.RegisterConstant(Inert<IExceptionServices>());
        c.RegisterConstant(Inert<ICopyTextClipboard>());
        c.RegisterConstant<IUIThreadServices>(new InlineUIThread());
        c.RegisterConstant<IFileServices>(new FileServices());
        c.RegisterConstant<ITaskQueue>(new TaskQueue());
        // This registration uses a factory rather than a single constant, unlike the others.
        c.Register<IFileTXTIO>(() => new FileTXTIO());
        c.RegisterConstant<IColorServices>(new ColorServices());
        c.RegisterConstant<TORRERENChartServices.IChartServices>(new TORRERENChartServices.ChartServices());
        c.RegisterConstant<IGOSChartsBusiness>(new TORRERENChartsBusiness());
        c.RegisterConstant<IReflectionSeriesConverter>(new ReflectionSeriesConverter());
        c.RegisterConstant<IAppState>(new PoolBrivirel());
    }

    /// <summary>
    /// DispatchProxy.Create builds a class that implements interface T and sends every call to
    /// InertProxy.Invoke.
    /// </summary>
    private static T Inert<T>() where T : class => DispatchProxy.Create<T, InertProxy>();

    public class InertProxy : DispatchProxy
    {
        /// <summary>
        /// A Task return gets an already completed task. Other value types get their default
        /// through Activator.CreateInstance, for example false for bool or 0 for int. Void,
        /// reference types and Task&lt;T&gt; get null.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.ReturnType == typeof(Task) ? Task.CompletedTask
            : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    /// <summary>
    /// It always reports being on the UI thread and runs every action inline and synchronously.
    /// Dispatched work has therefore finished by the time the call returns, and tests can assert
    /// right away.
    /// </summary>
    private sealed class InlineUIThread : IUIThreadServices
    {
        public bool IsOnUIThread => true;
        public void RunOnUIThread(Action action) => action();
        public T RunOnUIThread<T>(Func<T> function) => function();
        public Task RunOnUIThreadAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<T> RunOnUIThreadAsync<T>(Func<T> function) => Task.FromResult(function());
    }
}
