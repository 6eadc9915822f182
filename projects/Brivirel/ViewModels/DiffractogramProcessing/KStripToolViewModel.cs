using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Seleção do método de remoção Kα₂ do passo 1 (decomposição básica).</summary>
public sealed partial class KStripToolViewModel : ViewModelBase
{
    private KStripMethodItem? _selectedMethod;
    [Reactive] private bool isRachinger;
    [Reactive] private bool isPclm;

    public KStripToolViewModel(IKStripToolHost host)
    {
        // Validates host and both observables up front so a bad host fails at construction, not at
        // first command.
        ArgumentNullException.ThrowIfNull(host);
        var isBusy = host.IsBusy;
        var canRunIdle = host.CanRun;
        ArgumentNullException.ThrowIfNull(isBusy);
        ArgumentNullException.ThrowIfNull(canRunIdle);

        Methods = new[]
        {
            new KStripMethodItem(
                KStripMethod.Rachinger,
                "Rachinger (classic)",
                "Rachinger recursive Kα₂ stripping",
                ProcessingReferences.ForKStrip(KStripMethod.Rachinger)),
            new KStripMethodItem(
                KStripMethod.Pclm,
                "PCLM (penalized)",
                "Penalized composite link model",
                ProcessingReferences.ForKStrip(KStripMethod.Pclm)),
        };
        // Index 1 is PCLM, the default; RestoreDefaults uses the same index, so reordering Methods
        // changes both.
        SelectedMethod = Methods[1];

        // Executa o método; com uma execução em curso, o mesmo comando cancela.
        isBusy.Subscribe(busy => _isBusy = busy);
        // While busy the command stays enabled even if CanRun is false, because it then acts as
        // cancel.
        var canRun = isBusy.CombineLatest(canRunIdle, (busy, idle) => busy || idle);
        RunCommand = ReactiveCommand.Create(
            () =>
            {
                // Reads the cached flag from the IsBusy subscription; the command decides between
                // cancel and run at click time, not at subscription time.
                if (_isBusy) host.Cancel();
                else _ = host.RunAsync();
            },
            canRun);

        // Executa um estágio do método.
        StepCommand = ReactiveCommand.Create(() => { _ = host.StepAsync(); }, canRunIdle);
    }
    /// <summary>
    /// Declared after the constructor but assigned by the IsBusy subscription made there.
    /// </summary>
    private bool _isBusy;

    /// <summary>Os dois métodos implementados, na ordem do seletor.</summary>
    public IReadOnlyList<KStripMethodItem> Methods { get; }

    /// <summary>Método escolhido; atualiza as referências e os controles específicos do PCLM.</summary>
    public KStripMethodItem? SelectedMethod
    {
        get => _selectedMethod;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMethod, value);
            // Both flags become false when the selection is null.
            IsRachinger = value?.Method == KStripMethod.Rachinger;
            IsPclm = value?.Method == KStripMethod.Pclm;
            // SelectedReferences is computed, so the change notice must be raised by hand here.
            this.RaisePropertyChanged(nameof(SelectedReferences));
        }
    }

    /// <summary>
    /// Automatic penalty is on by default, so Penalty is ignored in requests until the user turns
    /// it off.
    /// </summary>
    [Reactive] private bool autoPenalty = true;
    [Reactive] private double penalty = 1000d;

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> StepCommand { get; }

    /// <summary>Referências citadas pelo método escolhido (vazia se nenhum).</summary>
    public IReadOnlyList<PaperReference> SelectedReferences =>
        SelectedMethod?.References ?? Array.Empty<PaperReference>();

    /// <summary>Método e parâmetros de remoção do passo 1; tau e os comprimentos de onda
    /// vêm do instrumental ativo. Com penalidade automática, a penalidade fica nula.</summary>
    public KAlpha2StripRequest ToRequest(double lambda1, double lambda2, double tau) => new()
    {
        Method = SelectedMethod?.Method ?? KStripMethod.Rachinger,
        Lambda1 = lambda1,
        Lambda2 = lambda2,
        Tau = tau,
        Degree = 3,
        Segments = null,
        Penalty = AutoPenalty ? null : Math.Max(0d, Penalty),
    };

    /// <summary>
    /// Must mirror the initial values: PCLM, automatic penalty, penalty 1000.
    /// </summary>
    public void RestoreDefaults()
    {
        SelectedMethod = Methods[1];
        AutoPenalty = true;
        Penalty = 1000d;
    }
}
