/*
 * Wraps an AvaloniaEdit TextDocument so callers can read, replace, undo and redo its text, with
 * each public member except SetActions going through IUIThreadServices.RunOnUIThread to reach the
 * document. SetActions must run first: it installs the error and text-changed callbacks and builds
 * the first document, and until then Document is null. A plain-text backup is refreshed before
 * undo, redo, replace and undo-stack clearing. A failure reported through throwException rebuilds
 * a fresh document from that backup, publishes it on DocumentChanged and rewires CanUndo, CanRedo
 * and text notifications to the new instance.
 */
using AvaloniaEdit.Document;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Brivirel.ViewModels.Pelrenia;
using ReactiveUI;
using ReactiveUI.Binding;

namespace Brivirel.Views.Pelrenia;

public class AvaloniaEditDocumentBusiness
    : ReactiveObject
    , IAvaloniaEditDocumentBusiness
    , IDisposable
{
    private IUIThreadServices uiThreadServices;

    /// <summary>
    /// Last text snapshot. newDocument seeds each rebuilt document from it, so after a failure the
    /// editor returns to this text; null or empty gives an empty document.
    /// </summary>
    private string textBackup = null;
    /// <summary>
    /// Set while RecoverDocumentAfterUndoRedoFailure runs, so a nested failure during the rebuild
    /// does not start a second recovery.
    /// </summary>
    private bool isRecovering = false;

    /// <summary>
    /// Nulls are filtered out because the backing BehaviorSubject starts with null. Once a document
    /// exists, a late subscriber gets the current one at once and then each replacement.
    /// </summary>
    public IObservable<TextDocument> DocumentChanged
    {
        get
        {
            return documentChanged
                .Where(d => d != null)
                .Select(d => d);
        }
    }

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    private readonly BehaviorSubject<TextDocument> documentChanged
        = new(null);

    private TextDocument _document;

    /// <summary>
    /// Raising change notification lets the property chains observed through WhenAnyValueUnsafe, on
    /// Text and UndoStack, see a swap to a new document instance.
    /// </summary>
    private TextDocument Document
    {
        get
        {
            return _document;
        }

        set
        {
            this.RaiseAndSetIfChanged(ref _document, value);
        }
    }

    /// <summary>
    /// Null before SetActions; ReactiveCreate reassigns these on every rebuild.
    /// </summary>
    public IObservable<bool> CanUndo { get; private set; } = null;

    public IObservable<bool> CanRedo { get; private set; } = null;

    private Action<Exception> ThrowExceptionAction;

    private Action<string> ChangedText;

    #region ctor
    /// <summary>
    /// The argument is used first, then the container; if both give null the constructor throws. No
    /// document is created here.
    /// </summary>
    public AvaloniaEditDocumentBusiness(IUIThreadServices uIThreadServices = null)
    {
        this.uiThreadServices = uIThreadServices
            ?? Locator.ConstantContainer.Resolve<IUIThreadServices>()
            ?? throw new ArgumentNullException(nameof(uIThreadServices));
    }


    /// <summary>
    /// Relay between the document's text observation and the ChangedText callback. It lives for the
    /// whole object, while the subscriptions into and out of it are recreated by each newDocument.
    /// </summary>
    private Subject<string> ChangeDocumentText = new();

    /// <summary>
    /// Both callbacks are required. The call then builds the first document; before that, the
    /// guarded methods return early or return a default.
    /// </summary>
    public void SetActions(Action<Exception> throwExceptionAction, Action<string> changedText)
    {
        this.ThrowExceptionAction = throwExceptionAction
            ?? throw new ArgumentNullException(nameof(throwExceptionAction));

        this.ChangedText = changedText
            ?? throw new ArgumentNullException(nameof(changedText));

        newDocument();
    }

    #endregion ctor

    #region Create
    /// <summary>
    /// newDocument calls this last, after subscriptions has been cleared, so there is exactly one
    /// forwarding subscription per document. Because ChangeDocumentText does not replay, any text
    /// relayed before this point is not passed on to ChangedText.
    /// </summary>
    private void ReactiveCreate()
    {
        CanUndo = this.WhenAnyValueUnsafe(x => x.Document.UndoStack.CanUndo);

        CanRedo = this.WhenAnyValueUnsafe(x => x.Document.UndoStack.CanRedo);

        subscriptions.Add(
            ChangeDocumentText.Subscribe(
                text =>
                {
                    ChangedText?.Invoke(text);
                }
            )
        );
    }
    #endregion Create
    #region Clear
    public void ClearUndoStack()
    {
        if (Document is null)
        {
            return;
        }
        try
        {
            uiThreadServices.RunOnUIThread(
                () =>
                {
                    // Snapshot taken before clearing, so a later failure restores the text the
                    // cleared history ended at.
                    textBackup = Document.Text.Substring(0);

                    if (Document.UndoStack.AcceptChanges)
                    {
                        Document.UndoStack.ClearAll();
                    }
                }
            );
        }
        catch (Exception ex)
        {
            // The error is reported and the document is rebuilt from textBackup.
            throwException(ex);
        }
    }
    #endregion Clear

    #region LineColumn
    /// <summary>
    /// Offsets outside the text are clamped before conversion. The result is default when there is
    /// no document or the conversion fails.
    /// </summary>
    public LineColumn GetLineColumn(int offSet)
    {
        if (Document is null)
        {
            return default;
        }
        try
        {
            return uiThreadServices.RunOnUIThread(
                () =>
                {
                    return lineColumn(offSet);
                }
            );
        }
        catch (Exception ex)
        {
            throwException(ex);
            return default;
        }
    }


    private LineColumn lineColumn(int offset)
    {
        var location = Document.GetLocation(NormalizeOffset(Document, offset));

        return new LineColumn(location.Line, location.Column);
    }


    /// <summary>
    /// int.MinValue marks no result and is returned when there is no document or the conversion
    /// fails. Line and column are clamped first, so out-of-range input still maps to a valid
    /// offset.
    /// </summary>
    public int GetOffset(LineColumn location)
    {
        if (Document is null)
        {
            return int.MinValue;
        }
        try
        {
            return uiThreadServices.RunOnUIThread(
                () => offset(location)
            );
        }
        catch (Exception ex)
        {
            throwException(ex);
            return int.MinValue;
        }
    }


    private int offset(LineColumn location)
    {
        return Document.GetOffset(NormalizeLocation(Document, new TextLocation(location.Line, location.Column)));
    }
    #endregion LineColumn

    #region Do Undo & Redo
    /// <summary>
    /// Copies the pre-undo text into currentText and textBackup. A NullReferenceException from the
    /// undo rebuilds the document from that snapshot instead of being reported, whether it is
    /// caught inside the UI-thread callback or surfaces from RunOnUIThread. Other exceptions go to
    /// throwException. The outer handler checks currentText because the exception may come before
    /// the snapshot is taken.
    /// </summary>
    public void Undo()
    {
        if (Document is null)
        {
            return;
        }

        string currentText = null;

        try
        {
            uiThreadServices.RunOnUIThread(
                () =>
                {
                    if (Document.UndoStack.CanUndo)
                    {
                        currentText = Document.Text.Substring(0);

                        textBackup = currentText;

                        try
                        {
                            ExecuteUndo(Document);
                        }
                        catch (NullReferenceException)
                        {
                            RecoverDocumentAfterUndoRedoFailure(currentText);
                        }
                    }
                }
            );
        }
        catch (NullReferenceException)
        {
            if (currentText is not null)
            {
                RecoverDocumentAfterUndoRedoFailure(currentText);
            }
        }
        catch (Exception ex)
        {
            throwException(ex);
        }
    }

    /// <summary>
    /// Mirrors Undo for redo, with the same snapshot and recovery rules.
    /// </summary>
    public void Redo()
    {
        if (Document is null)
        {
            return;
        }

        string currentText = null;

        try
        {
            uiThreadServices.RunOnUIThread(
                () =>
                {
                    if (Document.UndoStack.CanRedo)
                    {
                        currentText = Document.Text.Substring(0);

                        textBackup = currentText;

                        try
                        {
                            ExecuteRedo(Document);
                        }
                        catch (NullReferenceException)
                        {
                            RecoverDocumentAfterUndoRedoFailure(currentText);
                        }
                    }
                }
            );
        }
        catch (NullReferenceException)
        {
            if (currentText is not null)
            {
                RecoverDocumentAfterUndoRedoFailure(currentText);
            }
        }
        catch (Exception ex)
        {
            throwException(ex);
        }
    }

    /// <summary>
    /// Clamps into [0, TextLength], and the end offset itself counts as valid. With TextLength 10:
    /// -3 gives 0, 15 gives 10 and 4 stays 4.
    /// </summary>
    private static int NormalizeOffset(TextDocument document, int offset)
    {
        if (offset <= 0)
        {
            return 0;
        }

        if (offset >= document.TextLength)
        {
            return document.TextLength;
        }

        return offset;
    }

    private static TextLocation NormalizeLocation(TextDocument document, TextLocation location)
    {
        int line = location.Line <= 0
            ? 1
            : location.Line > document.LineCount
                ? document.LineCount
                : location.Line;

        int lineLength = document.GetLineByNumber(line).Length + 1;

        int column = location.Column <= 0
            ? 1
            : location.Column > lineLength
                ? lineLength
                : location.Column;

        return new TextLocation(line, column);
    }

    /// <summary>
    /// Virtual so a subclass can change how undo runs. A NullReferenceException from it triggers
    /// document recovery in Undo.
    /// </summary>
    protected virtual void ExecuteUndo(TextDocument document)
    {
        document.UndoStack.Undo();
    }

    protected virtual void ExecuteRedo(TextDocument document)
    {
        document.UndoStack.Redo();
    }

    /// <summary>
    /// Rebuilds the document from currentText. Errors go straight to ThrowExceptionAction and not
    /// to throwException, because throwException would start another rebuild.
    /// </summary>
    private void RecoverDocumentAfterUndoRedoFailure(string currentText)
    {
        if (isRecovering)
        {
            return;
        }

        isRecovering = true;

        try
        {
            textBackup = currentText;

            newDocument();
        }
        catch (Exception ex)
        {
            ThrowExceptionAction?.Invoke(ex);
        }
        finally
        {
            isRecovering = false;
        }
    }
    #endregion Do Undo & Redo

    #region ReplaceText
    /// <summary>
    /// A length of int.MinValue means the whole current text. The backup is taken first, so a
    /// failed replace restores the pre-replace text. A whole-document replace with identical text
    /// returns without touching the document, so no undo entry or change notification is produced.
    /// </summary>
    public void ReplaceText(string text, int start = 0, int length = int.MinValue)
    {
        CopyText();

        var currentLength = GetLength();

        if (length == int.MinValue)
        {
            length = currentLength;
        }

        if (start == 0 && length == currentLength && text == GetText())
        {
            return;
        }

        try
        {
            uiThreadServices.RunOnUIThread(
                () =>
                {
                    ReplaceTextAction(text, start, length);
                }
            );
        }
        catch (Exception ex)
        {
            throwException(ex);
        }
    }

    /// <summary>
    /// Remove and Insert run inside one BeginUpdate/EndUpdate pair, so they form one undo step. For
    /// example, replacing 3 chars at offset 5 with "xy" removes 5..7 and then inserts "xy" at 5.
    /// </summary>
    private void ReplaceTextAction(string text, int start, int length)
    {
        Document.BeginUpdate();
        Document.Remove(start, length);
        Document.Insert(start, text);
        Document.EndUpdate();
    }
    #endregion ReplaceText

    #region Other
    /// <summary>
    /// Returns null on failure, after the error has been reported and the document rebuilt.
    /// </summary>
    public string GetText()
    {
        try
        {
            return uiThreadServices.RunOnUIThread(
                () =>
                {
                    return Document.Text.Substring(0);
                }
            );
        }
        catch (Exception ex)
        {
            throwException(ex);
            return null;
        }
    }

    /// <summary>
    /// Returns int.MinValue on failure, after the error has been reported and the document rebuilt.
    /// </summary>
    public int GetLength()
    {
        try
        {
            return uiThreadServices.RunOnUIThread(
                () =>
                {
                    return Document.TextLength;
                }
            );
        }
        catch (Exception ex)
        {
            throwException(ex);
            return int.MinValue;
        }
    }

    private void CopyText()
    {
        textBackup = GetText();
    }
    #endregion Other

    #region Exception
    /// <summary>
    /// Reports to the caller's callback, then swaps in a document built from textBackup, which
    /// drops the failed document and its undo history.
    /// </summary>
    private void throwException(Exception ex)
    {
        ThrowExceptionAction?.Invoke(ex);

        uiThreadServices.RunOnUIThread(() => newDocument());
    }

    /// <summary>
    /// The order matters. Old subscriptions are dropped first, and the text observation is attached
    /// before the restore. The restore is then wiped from the undo history so it cannot be undone,
    /// and only after that is the document published and the undo/redo observables rebuilt.
    /// textLength comes from the fresh, empty document.
    /// </summary>
    private void newDocument()
    {
        subscriptions.Clear();

        Document = new TextDocument();

        var textLength = GetLength();

        subscriptions.Add(
            this.WhenAnyValueUnsafe(x => x.Document.Text).Subscribe(
                text =>
                {
                    ChangeDocumentText.OnNext(text);
                }
            )
        );

        ReplaceTextAction(
            string.IsNullOrEmpty(textBackup)
                ? string.Empty
                : textBackup.Substring(0),
            0,
            textLength
        );
        Document.UndoStack.ClearAll();
        documentChanged.OnNext(Document);
        ReactiveCreate();
    }
    #endregion Exception

    #region Dispose
    /// <summary>
    /// Ends the text observation, the relay subject and DocumentChanged, so their subscribers
    /// receive no further values.
    /// </summary>
    public void Dispose()
    {
        subscriptions.Dispose();
        ChangeDocumentText.Dispose();
        documentChanged.Dispose();

        GC.SuppressFinalize(this);
    }
    #endregion Dispose
}
