namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
/// The editor's text document as the workfile editor uses it: text, edits, undo and positions.
/// </summary>
public interface IAvaloniaEditDocumentBusiness
{
    IObservable<bool> CanUndo { get; }

    IObservable<bool> CanRedo { get; }

    /// <summary>Failures go to throwExceptionAction; every change of the text to changedText.</summary>
    void SetActions(Action<Exception> throwExceptionAction, Action<string> changedText);

    LineColumn GetLineColumn(int offSet);

    int GetOffset(LineColumn location);

    void Undo();

    void Redo();

    /// <summary>Replaces length characters from start; the default length runs to the end of the text.</summary>
    void ReplaceText(string text, int start = 0, int length = int.MinValue);

    string GetText();

    int GetLength();
}
