/*
 * Keeps one detached 3D image window per stage. A DetachedWindowHost creates the window, sets the
 * image as its DataContext, and reports closing and relocation back to the stage, while the
 * stage's DetachedImage and HoldWindow values decide whether to show, clear or close it.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;
using ReactiveUI.Binding;

namespace Brivirel.Views.Results;

public sealed class Results3DImageWindowHost
{
    public Results3DImageWindow? Window => host.Window as Results3DImageWindow;
    private readonly DetachedWindowHost<Results3DImageViewModel> host;

    internal Results3DImageWindowHost(ResultsImageStageViewModel stage, Func<Window> owner)
    {
        host = new DetachedWindowHost<Results3DImageViewModel>(
            create: () => new Results3DImageWindow(),
            onOpened: (window, image) => window.DataContext = image,
            onClosed: stage.BringBack,
            onRelocated: stage.ReleaseWindowHold,
            ownerWindow: owner
        );

        stage.WhenAnyValue(x => x.DetachedImage, x => x.HoldWindow)
             .Subscribe(s => OnDetachedChanged(s.Property1, s.Property2));
    }

    /// <summary>
    /// Stages are held weakly, so each host lives only as long as its stage.
    /// </summary>
    private static readonly ConditionalWeakTable<ResultsImageStageViewModel, Results3DImageWindowHost> hosts = new();

    public static Results3DImageWindowHost Attach(ResultsImageStageViewModel stage, Func<Window> owner)
    {
        ArgumentNullException.ThrowIfNull(stage);
        ArgumentNullException.ThrowIfNull(owner);

        var attachedHost = hosts.GetValue(stage, s => new Results3DImageWindowHost(s, owner));
        // When a host already exists, GetValue skips the factory, so the newest owner is assigned
        // here.
        attachedHost.host.Owner = owner;
        return attachedHost;
    }

    private void OnDetachedChanged(Results3DImageViewModel? image, bool hold)
    {
        // A null image with hold set clears the window without closing it.
        if (image is not null) host.Show(image);
        else if (hold) host.Clear();
        else host.Close();
    }
}
