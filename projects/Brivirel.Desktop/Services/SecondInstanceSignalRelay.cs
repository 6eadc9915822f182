using System;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Logica pura do "trazer a instancia existente a frente" quando uma 2a instancia e disparada.
/// Abstrai UI-ready e o dispatch com UIThread/BringToFront atraves de delegates, permitindo
/// teste headless do cenario "2a instancia chega antes do UIThread subir".
/// </summary>
public sealed class SecondInstanceSignalRelay
{
    private readonly Func<bool> _isUiReady;
    private readonly Action<Action> _postToUi;
    private readonly Action _bringToFront;

    public SecondInstanceSignalRelay(Func<bool> isUiReady, Action<Action> postToUi, Action bringToFront)
    {
        _isUiReady = isUiReady ?? throw new ArgumentNullException(nameof(isUiReady));
        _postToUi = postToUi ?? throw new ArgumentNullException(nameof(postToUi));
        _bringToFront = bringToFront ?? throw new ArgumentNullException(nameof(bringToFront));
    }

    /// <summary>
    /// Re-checa UI-ready a cada chamada. Se falso, ignora; senao delega ao UIThread.
    /// Uma 2a instancia aberta antes de a UI subir e, portanto, silenciada.
    /// </summary>
    public void OnSignal()
    {
        // Readiness is checked again on every signal and not cached, so signals are dropped until
        // the UI is up and handled afterwards.
        if (!_isUiReady())
            return;

        // BringToFront is always posted to the UI thread, never called on the listener thread.
        _postToUi(_bringToFront);
    }
}
