namespace Brivirel.ViewModels.Main;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;

/// <summary>One page's lazily created panel, with the work's shared pool handed over once it exists.</summary>
/// <remarks>
/// A panel does not exist while no work does; it is created on first request once the work's shared pool exists, and it is
/// handed that pool right away. A page that missed that wiring would never live-refresh its pool-backed page; this builder
/// makes the connection automatic, uniform, and attempted exactly once per panel.
/// </remarks>
/// <remarks>
/// What it must never do is let a page's creation throw mid navigation; a failed page is reported and left unpooled rather than taking the window down.
/// </remarks>
public sealed class PanelSlot<T> where T : ViewModelPageBase
  {
    private readonly string name;
    private readonly System.Func<T> create;
    private readonly System.Func<PoolBrivirel?> pool;
    private readonly System.Action<string, System.Exception> reportFailure;
    // A behavior so a window resolving its own component finds the state already reported, not only the events still to come (finding/PhasePart "Components and windows").
    private readonly BehaviorSubject<T?> created = new(null);
    private T? value;
    private bool attempted;

    public PanelSlot(string name, System.Func<T> create, System.Func<PoolBrivirel?> pool,
      System.Action<string, System.Exception> reportFailure)
    {
      this.name = name ?? throw new System.ArgumentNullException(nameof(name));
      this.create = create ?? throw new System.ArgumentNullException(nameof(create));
      this.pool = pool ?? throw new System.ArgumentNullException(nameof(pool));
      this.reportFailure = reportFailure ?? throw new System.ArgumentNullException(nameof(reportFailure));
    }

    /// <summary>The panel once it exists.</summary>
    public T? Created => this.value;

    /// <summary>Reports each time the panel is created, so a component binding to this window resolves at the moment the panel it mirrors exists rather than at construction. Replays the panel if it already exists, so binding after the fact loses nothing.</summary>
    public System.IObservable<T> CreatedChanges => this.created.Where(panel => panel is not null).Select(panel => panel!);

    /// <returns>
    /// the panel, created on the first request made while the work's shared pool exists and connected to that pool;
    /// null while there is no pool, or once creation has failed.
    /// </returns>
    public T? Get()
    {
      if (this.value is not null)
      {
        return this.value;
      }

      var currentPool = this.pool();
      // Only one creation is ever attempted; after a failure Get keeps returning null rather than
      // retrying.
      if (this.attempted || currentPool is null)
      {
        return default;
      }

      // Set before create so a throwing factory is not called again on the next Get.
      this.attempted = true;
      try
      {
        this.value = this.create();
      }
      catch (System.Exception ex)
      {
        this.reportFailure(this.name, ex);
        return default;
      }

      // The pool is attached before the panel is announced, so subscribers receive a connected
      // panel.
      this.AttachPool(this.value, currentPool);
      this.created.OnNext(this.value);
      return this.value;
    }

    private void AttachPool(ViewModelPageBase panel, PoolBrivirel currentPool)
    {
      System.Threading.Tasks.Task task;
      try
      {
        task = panel.SetPool(currentPool);
      }
      catch (System.Exception ex)
      {
        this.reportFailure(this.name, ex);
        return;
      }

      // A task that already finished is handled inline; only one still running needs a
      // continuation.
      if (task.IsCompleted)
      {
        if (task.IsFaulted)
        {
          this.reportFailure(this.name, task.Exception!.GetBaseException());
        }

        return;
      }

      // The continuation runs only on fault, so a successful attach reports nothing.
      task.ContinueWith(
        finished => this.reportFailure(this.name, finished.Exception!.GetBaseException()),
        System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
    }
  }
