namespace Brivirel.ViewModels.Base;

/// <summary>
/// Marks a view model whose [Reactive] properties the ReactiveUI generator fills. It carries no
/// behaviour of its own: the class already derives from ReactiveObject (through ViewModelBase), which
/// is what the generator needs; the generator's [IReactiveObject] is for classes that can't, and on
/// one that does it would replace ReactiveObject's change notifications.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ReactiveClassAttribute : Attribute
{
}
