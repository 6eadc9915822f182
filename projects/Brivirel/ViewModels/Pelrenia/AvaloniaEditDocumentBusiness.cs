using AvaloniaEdit.Document;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brivirel.ViewModels.Pelrenia
    {
    /// <summary>
    /// Business-Klasse für AvalonieEdit
    /// </summary>
    public class AvaloniaEditDocumentBusiness : ReactiveObject, IAvaloniaEditDocumentBusiness
        {
        #region private Felder und Eigenschaften
        private IUIThreadServices uiThreadServices;

        private string? textBackup;

        private Action<TextDocument>? ChangedDocument;

        private Action<Exception>? ThrowExceptionAction;

        private Action<string>? ChangedText;
        #endregion Felder und Eigenschaften

        #region öffentliche Eigenschaften
        [Reactive]
        private TextDocument? Document { get; set; }

        /// <summary>
        /// Flag legt fest ob eine Aktion rückgängig gemacht werden kann
        /// </summary>
        public IObservable<bool> CanUndo { get; private set; }

        /// <summary>
        /// Flag ob ein Redo möglich ist
        /// </summary>
        public IObservable<bool> CanRedo { get; private set; }
        #endregion öffentliche Eigenschaften

        private Subject<string> ChangeDocumentText = new Subject<string>();


        /// <summary>
        /// Klassenkonstruktor
        /// </summary>
        /// <param name="uIThreadServices">Instanz der <see cref="IUIThreadServices"/></param>
        public AvaloniaEditDocumentBusiness(IUIThreadServices? uIThreadServices = null)
            {
            // An explicit service wins; otherwise it is resolved from the container, and the
            // constructor throws if neither yields one.
            this.uiThreadServices = uIThreadServices ?? Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(uIThreadServices));

            }

        /// <summary>
        /// Setzt Aktions-Delegaten
        /// </summary>
        /// <param name="changedDocument">Anonyme Funktion die aufgerufen wird, wenn das TextDocument geändert wird. Es wird die neue Instanz des TextDokument's mitgegeben</param>
        /// <param name="throwExceptionAction">Anonyme Funktion die aufgerufen wird, wenn eine Ausntahme aufgetrentern ist. Es wird die Instanz der Exception mitgegeben</param>
        /// <param name="changedText">Anonyme Funktion die bei einer Text-Änderung aufgerufen wird. Bei direkter Text-Beaarbeitung oder bei Undo/Redo</param>
        /// <exception cref="ArgumentNullException">Exception wird ausgelöst wenn 1. oder mehrere Paramenter NULL übergeben werden. </exception>
        public void SetActions(Action<TextDocument> changedDocument, Action<Exception> throwExceptionAction, Action<string> changedText)
            {
            ChangedDocument = changedDocument ?? throw new ArgumentNullException(nameof(changedDocument));
            ThrowExceptionAction = throwExceptionAction ?? throw new ArgumentNullException(nameof(throwExceptionAction));
            ChangedText = changedText ?? throw new ArgumentNullException(nameof(changedText));

            // init
            newDocument();
            }

        /// <summary>
        /// Reactive Daten erzeugen 
        /// </summary>
        private void ReactiveCreate()
            {
            // Rebuilt on every new document, so the stored observable changes after each rebuild
            // and earlier subscribers keep the previous one.
            CanUndo = this.WhenAnyValue(x => x.Document!.UndoStack.CanUndo);
            CanRedo = this.WhenAnyValue(x => x.Document!.UndoStack.CanRedo);

            ChangeDocumentText.Subscribe(text =>
            {
                ChangedText?.Invoke(text);
            });


            // Aktion wenn Document geändert wird
            this.WhenAnyValue(x => x.Document)
                .WhereNotNull()
                .Subscribe((document) =>
                {
                    ChangedDocument?.Invoke(document);
                });
            }


        /// <summary>
        /// Undo- und Redo-Aktionen werden zurückgesetzt. Änderungen werden sofort verbindlich
        /// </summary>
        public void ClearUndoStack()
            {

            if (Document == null)
                return;

            try
                {
                uiThreadServices.RunOnUIThread(() =>
                {
                    // Recovery copy taken before the history is discarded.
                    textBackup = Document.Text.Substring(0);

                    // wird schon beim akutellen Update verändert
                    if (Document.UndoStack.AcceptChanges)
                        Document.UndoStack.ClearAll();
                });
                }
            catch (Exception ex)
                {
                throwException(ex);
                }
            }

        /// <summary>
        /// Gibt die Position eines Offsets im Dokument als <see cref="TextLocation"/> zurück
        /// </summary>
        /// <returns>data as <see cref="TextLocation"/> structure</returns>
        public TextLocation GetLocation(int offSet)
            {
            // kein Document dann kein Return
            if (Document == null)
                return default;

            try
                {
                return uiThreadServices.RunOnUIThread(() =>
                {
                    return getLocation(offSet);
                });
                }
            catch (Exception ex)
                {
                throwException(ex);
                return default;
                }
            }

        private TextLocation getLocation(int offset)
            {
            return Document!.GetLocation(NormalizeOffset(Document!, offset));
            }

        /// <summary>
        /// Gibt den Offset einer <see cref="TextLocation"/>-Instanz im Dokument zurück
        /// </summary>
        /// <param name="location">data from <see cref="TextLocation"/> structur</param>
        /// <returns>Position in Dokument als Offset</returns>
        public int GetOffset(TextLocation location)
            {
            // kein Document dann kein Return
            if (Document == null)
                return int.MinValue;


            try
                {
                return uiThreadServices.RunOnUIThread(() =>
                {
                    return getOffset(location);
                });
                }
            catch (Exception ex)
                {
                throwException(ex);
                return int.MinValue;
                }
            }

        private int getOffset(TextLocation location)
            {
            return Document!.GetOffset(NormalizeLocation(Document!, location));
            }


        /// <summary>
        /// Macht die letzte Änderungen im Dokument wieder rückgängig
        /// </summary>
        public void Undo()
            {
            if (Document == null)
                return;

            string? currentText = null;

            try
                {
                uiThreadServices.RunOnUIThread(() =>
                {
                    if (Document!.UndoStack.CanUndo)
                        {
                        // Saved before undoing so a failed undo can restore this exact text.
                        currentText = Document!.Text.Substring(0);
                        textBackup = currentText;
                        try
                            {
                            ExecuteUndo(Document!);
                            }
                        catch (NullReferenceException)
                            {
                            // A NullReferenceException thrown by the undo stack inside the UI call
                            // is handled here by rebuilding from the text saved just before the
                            // undo.
                            RecoverDocumentAfterUndoRedoFailure(currentText!);
                            }
                        }
                });

                }
            catch (NullReferenceException)
                {
                // Reached only if the exception escapes the UI call; currentText is null when
                // nothing was captured, and then no rebuild happens.
                if (currentText != null)
                    RecoverDocumentAfterUndoRedoFailure(currentText);
                }
            catch (Exception ex)
                {
                throwException(ex);
                }
            }

        /// <summary>
        /// Führt Änderungen im Dokument, die durch den Undo-Vorgang Rückgängig gemcht wurden, wieder aus.
        /// </summary>
        public void Redo()
            {
            if (Document == null)
                return;

            string? currentText = null;

            try
                {
                uiThreadServices.RunOnUIThread(() =>
                {
                    if (Document != null && Document.UndoStack.CanRedo)
                        {
                        currentText = Document.Text.Substring(0);
                        textBackup = currentText;
                        try
                            {
                            ExecuteRedo(Document!);
                            }
                        catch (NullReferenceException)
                            {
                            RecoverDocumentAfterUndoRedoFailure(currentText!);
                            }
                        }
                });
                }
            catch (NullReferenceException)
                {
                if (currentText != null)
                    RecoverDocumentAfterUndoRedoFailure(currentText);
                }
            catch (Exception ex)
                {
                throwException(ex);
                }
            }

        /// <summary>
        /// Ersetzt einen Text ab einer <paramref name="start"/> mit einer wählbaren <paramref name="length"/> durch
        /// einen neuen Text <paramref name="text"/>.
        /// </summary>
        /// <param name="text">Text der eingefügt werden soll</param>
        /// <param name="start">Position ab der der Text eingefügt werden soll.</param>
        /// <param name="length">Länge des Text der ersetzt werden solll</param>
        public void ReplaceText(string text, int start = 0, int length = int.MinValue)
            {
            // The current text becomes the recovery copy, so a failing replace restores the state
            // before this call.
            CopyText();
            var text1 = GetLength();
            // int.MinValue is the "whole text" marker: with the defaults, start 0 and full length,
            // the entire document is replaced.
            if (length == int.MinValue)
                length = text1;

            // Replacing the whole text with identical text is skipped, so no empty change enters
            // the undo history or raises change notifications.
            if (start == 0 && length == text1 && text == GetText())
                return;

            try
                {
                uiThreadServices.RunOnUIThread(() =>
                {
                    ReplaceTextAction(text, start, length);
                });
                }
            catch (Exception ex)
                {
                throwException(ex);
                }
            }

        /// <summary>
        /// Ersetzt den Text im Dokument
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="start">start</param>
        /// <param name="length">length</param>
        private void ReplaceTextAction(string text, int start, int length)
            {
            // Remove and insert inside one update group, so undo reverts the replacement in one
            // step and observers see one change.
            Document!.BeginUpdate();

            // start and length are not normalized; values outside the document throw and end in
            // throwException and a rebuild.
            Document.Remove(start, length);
            Document.Insert(start, text);

            Document.EndUpdate();
            }

        /// <summary>
        /// Returns the derzeitigen Text im Dokument
        /// </summary>
        /// <returns>Text</returns>
        public string? GetText()
            {
            try
                {
                return uiThreadServices.RunOnUIThread(() =>
                {
                    // Copying is not needed for immutability; this returns the text read on the UI
                    // thread.
                    return Document!.Text.Substring(0);
                });
                }
            catch (Exception ex)
                {
                throwException(ex);
                return null;
                }
            }

        /// <summary>
        /// Returns länge vom derzeitigen Text im Dokument 
        /// </summary>
        /// <returns>Länge vom Text</returns>
        public int GetLength()
            {
            try
                {
                return uiThreadServices.RunOnUIThread(() =>
                {
                    return Document!.TextLength;
                });

                }
            catch (Exception ex)
                {
                throwException(ex);
                // int.MinValue marks a failed read; ReplaceText uses the same value for "whole
                // length", so after a failure the equality check compares against it.
                return int.MinValue;
                }

            }

        private static int NormalizeOffset(TextDocument document, int offset)
            {
            // Clamps into 0..TextLength, e.g. with 10 characters, -3 gives 0 and 25 gives 10.
            if (offset <= 0)
                return 0;

            if (offset >= document.TextLength)
                return document.TextLength;

            return offset;
            }

        private static TextLocation NormalizeLocation(TextDocument document, TextLocation location)
            {
            // Lines are 1-based and clamped to 1..LineCount.
            var line = location.Line <= 0
                            ? 1
                            : location.Line > document.LineCount
                                ? document.LineCount
                                : location.Line;

            var currentLine = document.GetLineByNumber(line);
            // Columns are 1-based; the column after the last character is valid, e.g. a line of 5
            // characters allows columns 1..6.
            var maxColumn = currentLine.Length + 1;
            var column = location.Column <= 0
                                ? 1
                                : location.Column > maxColumn
                                    ? maxColumn
                                    : location.Column;

            return new TextLocation(line, column);
            }

        protected virtual void ExecuteUndo(TextDocument document)
            {
            document.UndoStack.Undo();
            }

        protected virtual void ExecuteRedo(TextDocument document)
            {
            document.UndoStack.Redo();
            }


        private void RecoverDocumentAfterUndoRedoFailure(string currentText)
            {
            textBackup = currentText;
            newDocument();
            }

        private void CopyText()
            {
            textBackup = GetText();
            }


        /// <summary>
        /// Aufruf der Aktion <see cref="ThrowExceptionAction"/>
        /// </summary>
        /// <param name="ex">Instanz der <see cref="Exception"/></param>
        private void throwException(Exception ex)
            {
            // The caller hears of the error first; the document is then rebuilt from textBackup
            // whatever the failure was.
            ThrowExceptionAction?.Invoke(ex);
            uiThreadServices.RunOnUIThread(() => newDocument());
            }

        /// <summary>
        /// Instanz einer neuen <see cref="TextDocument"/> erzeugen
        /// </summary>
        private void newDocument()
            {
            // Every rebuild swaps in a fresh document, re-subscribes its text, reloads textBackup,
            // empties the undo history and raises ChangedDocument, so after any caught failure
            // callers hold a different TextDocument instance than before.
            Document = new TextDocument();
            // Read before the reload, on the empty new document, so the removal replaces zero
            // characters and the backup text is only inserted.
            var textBackupLength = this.GetLength();
            // Each rebuild adds another subscription on Document.Text without disposing the
            // earlier ones, so text changes can reach ChangedText more than once after several
            // rebuilds.
            this.WhenAnyValue(x => x.Document!.Text).Subscribe(text =>
            {
                ChangeDocumentText.OnNext(text);
            });
            // A null or empty backup loads an empty document; otherwise the last saved text is
            // restored.
            this.ReplaceTextAction(string.IsNullOrEmpty(textBackup) ? string.Empty : textBackup.Substring(0), 0, textBackupLength);
            // The reload itself must not be undoable, otherwise the first Undo would empty the
            // restored document.
            Document.UndoStack.ClearAll();

            ChangedDocument?.Invoke(Document);

            // Also runs on every rebuild, so the CanUndo and CanRedo observables are replaced and
            // the handlers are subscribed again each time.
            ReactiveCreate();
            }
        }
    }
