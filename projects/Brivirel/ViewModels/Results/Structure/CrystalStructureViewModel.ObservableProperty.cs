/*
 * Declares five bindable display settings on the crystal structure view model. The ReactiveUI
 * source generator supplies each partial property's backing field and setter, so assigning a value
 * that differs from the current one raises a property-changed notification that bindings and
 * observers react to.
 */
using Viewer3D.Crystal;
using Viewer3D;
using Pelrenia.Results;
using Pelrenia.Math;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Brivirel.ViewModels.Base;
using Brivirel.Models.Results;
using BaseLibrary.DependencyInjection;
using SkiaSharp;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel
{
    [Reactive]
    public partial CrystalStyle Style { get; set; }

    [Reactive]
    public partial bool ShowBoundaryAtoms { get; set; }

    [Reactive]
    public partial double BallScale { get; set; }

    [Reactive]
    public partial bool CompleteCoordination { get; set; }

    [Reactive]
    public partial bool SwitchMesh { get; set; }

}
