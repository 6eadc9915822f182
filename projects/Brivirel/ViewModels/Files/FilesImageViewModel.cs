/*
 * A page view model that holds the path of a file to show as an image. The path is set from
 * outside through SetFilePath, and bound views are notified when it changes.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Files;

/// <inheritdoc />
public class FilesImageViewModel : ViewModelPageBase
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FilePath
    {
        get => field;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <inheritdoc />
    public FilesImageViewModel(IDialogService? dialog = null, IGOSNotification? notification = null, BaseLibrary.IExceptionServices? exceptionServices = null, ICopyTextClipboard? textClipboard = null) : base(dialog, notification, exceptionServices, textClipboard)
    {
    }

    /// <summary>
    /// Overridden with an empty body, so this page sets up no reactive subscriptions of its own.
    /// </summary>
    protected override void ReactiveCreate()
    {
    }

    /// <summary>
    /// Setting a path equal to the current one raises no notification.
    /// </summary>
    public void SetFilePath(string value)
    {
        FilePath = value;
    }
}
