using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Folding;
using FluentAvalonia.UI.Controls;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Pelrenia;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.Binding;
using ReactiveUI;
using TextMate;
using TextMate.Models;
using Pelrenia.Objects;


namespace Brivirel.Views.Pelrenia
{
    public partial class PelreniaEditorView : UserControlViewModelInterface<PelreniaEditorViewModel>
    {
        private static readonly TimeSpan timeToHotKey = TimeSpan.FromMilliseconds(2000);

        // Linguagem e opcoes do editor - inicializadas uma unica vez na classe
        // (a 1a view instanciada paga o custo, nao cada Open() ou mudanca de aba)
        private static Language _pelreniaLanguage;
        private static readonly RegistryOptions _registryOptions
            = new RegistryOptions(ThemeName.DarkPlus);
        private static readonly PelreniaCompletionData[] _completionItems
            = PelreniaEditorSetup.CompletionItems;

        private readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();

        private readonly PelreniaRadiationHelper _radiationHelper;
        private readonly PelreniaDataFileCompletionHelper _dataFileHelper;

        private AvaloniaEdit.TextMate.TextMate.Installation _textMateInstallation;
        private readonly PelreniaFoldingStrategy _foldingStrategy = new PelreniaFoldingStrategy();
        private FoldingManager _foldingManager;

        private PelreniaBlockGuideRenderer _blockGuideRenderer;
        /// <summary>
        /// -1 means no caret line has been recorded yet, since real caret lines start at 1.
        /// </summary>
        private int _lastCaretLine = -1;
        private IDisposable _blockHighlightSubscription;

        private readonly TextEditorOptions _editorOptions = PelreniaEditorSetup.CreateOptions();
        private IDisposable _textSignsSubscription;
        private IDisposable _documentSubscription;

        // Debounce do recalculo dos blocos: UpdateFoldings refaz o parse do
        // arquivo inteiro (breaks_fold), pesado - rodar a cada tecla travava o
        // editor. Agendado no DispatcherTimer, o parse so roda quando o texto
        // fica em paz por 500 ms.
        private readonly DispatcherTimer _foldingUpdateTimer;

        private PelreniaCompletionPopup _completionPopup;
        private string _value0ShownKey;
        private Popup? _declarationTooltip;
        private string _declarationTooltipKey;
        private bool _declarationTooltipSuppressed;

        // Diagnostico de erro do engine - sublinhado ondulado + ToolTip, padrao "Problems"
        private readonly PelreniaEngineErrorRenderer _engineErrorRenderer;
        private PelreniaEngineErrorTooltipProvider _engineErrorTooltipProvider;
        private IDisposable _engineDiagnosticsSubscription;

        // Trechos editados pelo agente - underlay verde segue o documento
        private readonly PelreniaAgentEditRenderer _agentEditRenderer;
        private IDisposable _agentEditSubscription;

        private bool viewIsShowing;
        /// <summary>
        /// Starts far in the past so the first hotkey is never treated as falling within
        /// timeToHotKey of an earlier one.
        /// </summary>
        private TimeSpan lastHotKeyTime = new TimeSpan(-100, 0, 0);

        internal const double HelpPanelWidth = 320d;
        internal const double HelpPanelMinWidth = 260d;

        private static Action<object> deferredAction;


        static PelreniaEditorView()
        {
            // Resolved once in the static constructor from the shared registry, so the first view
            // created pays the lookup and later views reuse it.
            _pelreniaLanguage = _registryOptions.GetLanguageByExtension(".sin");
        }

        public PelreniaEditorView()
        {
            InitializeComponent(true);

            _radiationHelper = new PelreniaRadiationHelper(pelreniaTextServices);
            _dataFileHelper = new PelreniaDataFileCompletionHelper(pelreniaTextServices);

            _blockGuideRenderer = PelreniaEditorSetup.ConfigureTextArea(
                editor,
                () => editor.TextArea.Caret.Line,
                () => vm == null || vm.IsShowBlockGuides,
                () => vm == null || vm.IsShowBlockBackground);

            _engineErrorRenderer = PelreniaEditorSetup.AddEngineErrorRenderer(editor);
            _engineErrorTooltipProvider = new PelreniaEngineErrorTooltipProvider(editor.TextArea.TextView, _engineErrorRenderer);

            _agentEditRenderer = PelreniaEditorSetup.AddAgentEditRenderer(editor);
            AvaloniaHelps.ControlChangingSize(editor, 500);

            editor.TextArea.Caret.PositionChanged += Caret_PositionChanged;

            helpPanel.PropertyChanged += HelpPanel_PropertyChanged;
            // o painel pode abrir aberto por estado restaurado (vm.HelpPanelOpen)
            helpPanel.AttachedToVisualTree += (_, _) => ApplyHelpColumns();

            // Registered for the tunnel phase with handledEventsToo set, so the view sees key
            // presses before the editor and even after a child marks them handled.
            AddHandler(KeyDownEvent, View_KeyDown, RoutingStrategies.Tunnel, true);

            editor.TextArea.TextEntered += TextArea_TextEntered;
            editor.TextArea.TextEntering += TextArea_TextEntering;

            editor.TextArea.GotFocus += (_, _) =>
            {
                if (vm != null) vm.GotFocus = true;
            };
            editor.TextArea.LostFocus += (_, _) =>
            {
                if (vm != null) vm.GotFocus = false;

                // Completion list, declaration tooltip and caret position belong to a focused
                // editor; they are cleared so nothing stale stays on screen after focus moves.
                CloseCompletionWindow();
                HideDeclarationTooltip();
                tbLine.Text = null;
                tbCol.Text = null;
            };

            // scrollar o documento desloca o texto - tooltip e lista de sugestoes viram resquicio
            editor.TextArea.TextView.ScrollOffsetChanged += (_, _) =>
            {
                HideDeclarationTooltip();
                CloseCompletionWindow();
            };

            editor.TextArea.SelectionChanged += (_, _) => SelectionViewToVM();

            tbtSearch.IsCheckedChanged += (_, e) =>
            {
                // IsChecked is a nullable bool, so the null (indeterminate) state opens and closes
                // nothing.
                if (tbtSearch.IsChecked == true)
                {
                    editor.SearchPanel?.Open();
                }
                else if (tbtSearch.IsChecked == false)
                {
                    editor.SearchPanel?.Close();
                }
            };

            // painel de busca fechado por outro atalho - devolve o botao junto
            editor.TemplateApplied += (_, _) =>
            {
                // Closing or opening the search panel by a shortcut bypasses the toggle button;
                // mirroring attach and detach keeps the button in step with the panel.
                editor.SearchPanel!.DetachedFromVisualTree += (_, _) => tbtSearch.IsChecked = false;
                editor.SearchPanel!.AttachedToVisualTree += (_, _) => tbtSearch.IsChecked = true;
            };

            var cutCommand = ReactiveCommand.Create(() => editor.Cut());
            btCut.Command = cutCommand;
            mfCut.Command = cutCommand;

            var copyCommand = ReactiveCommand.Create(() => editor.Copy());
            btCopy.Command = copyCommand;
            mfCopy.Command = copyCommand;

            var pasteCommand = ReactiveCommand.Create(async () => await PasteFromClipboardAsync());
            btPaste.Command = pasteCommand;
            mfPaste.Command = pasteCommand;

            editor.TextArea.PointerWheelChanged += TextArea_PointerWheelChanged;

            // o Document e reatribuido em cada documento novo - reaplica
            // a sintaxe e reinstala o folding
            editor.PropertyChanged += (_, e) =>
            {
                // The property is matched by name because the handler is attached to the base
                // AvaloniaObject event and sees every property change of the editor.
                if (e.Property.Name == nameof(editor.Document))
                {
                    UpadteSyntaxe();
                }
            };

            _foldingUpdateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500),
            };

            _foldingUpdateTimer.Tick += (_, _) =>
            {
                // The timer is stopped before parsing so that one quiet period yields exactly one
                // UpdateFoldings call, not one every 500 ms.
                _foldingUpdateTimer.Stop();
                UpdateFoldings();
            };

            // folding recalculado a cada tecla - agendado com debounce, nunca sincrono
            editor.TextChanged += (_, _) =>
            {
                if (_foldingManager == null) return;
                // Restarting the timer on every change means the parse runs only 500 ms after the
                // last keystroke; a steady stream of typing keeps pushing it back. Nothing is
                // scheduled until a folding manager exists.
                _foldingUpdateTimer.Stop();
                _foldingUpdateTimer.Start();
            };
        }

        private void ToolbarHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only changes cannot alter which toolbar mode fits, so the costly double
            // measure is skipped.
            if (!e.WidthChanged) return;

            var newMode = EditorToolbarLayout.Choose(
                e.NewSize.Width,
                MeasureToolbarGroups(EditorToolbarMode.Wide),
                MeasureToolbarGroups(EditorToolbarMode.Compact));

            ApplyToolbarMode(newMode);
        }

        private double MeasureToolbarGroups(EditorToolbarMode mode)
        {
            // Reflow real: invalida a medida dos filhos (grupos e botoes) e mede os grupos
            // sem restricao - a largura devolvida e exatamente a que os grupos pedem no modo.
            ApplyToolbarMode(mode);

            // Descendants cache their desired size; without invalidating each one the group
            // measure would return the width of the previous mode.
            foreach (var child in toolbarGroups.GetVisualDescendants().OfType<Layoutable>())
            {
                child.InvalidateMeasure();
            }
            toolbarGroups.InvalidateMeasure();
            // An infinite constraint makes the groups report their natural width rather than one
            // clipped to the current host.
            toolbarGroups.Measure(Size.Infinity);
            return toolbarGroups.DesiredSize.Width;
        }

        internal void ApplyToolbarMode(EditorToolbarMode mode)
        {
            var modeClass = EditorToolbarLayout.ClassOf(mode);
            toolbarHost.Classes.Set("wide", modeClass == "wide");
            toolbarHost.Classes.Set("narrow", modeClass == "narrow");
        }

        protected override void AssociatedVM()
        {
            // editor unico compartilhado - TODA view assume o estado que e dela.
            // Options e folding valem para qualquer aba; so o highlight de linguagem
            // e do documento-dono e vem de UpadteSyntaxe quando a view aparece.
            editor.Options = _editorOptions;
            SubscribeTextSigns();
            SubscribeDocument();
            SubscribeBlockHighlight();
            SubscribeEngineDiagnostics();
            SubscribeAgentEdit();
        }

        /// <summary>Mantem o destaque verde das edicoes do agente no editor. Espelha o
        /// padrao do EngineDiagnostics (Subscribe com dispatch no UIThread).</summary>
        private void SubscribeAgentEdit()
        {
            _agentEditSubscription?.Dispose();
            if (vm == null) return;

            _agentEditSubscription = vm.WhenAnyValue(x => x.AgentEditedLines)
                .Subscribe(lines =>
                {
                    // Applied at once when already on the UI thread so the highlight is not a
                    // frame late; otherwise it is posted because renderers may only be touched
                    // there.
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        _agentEditRenderer.SetLines(lines);
                    }
                    else
                    {
                        Dispatcher.UIThread.Post(() => _agentEditRenderer.SetLines(lines));
                    }
                });
        }

        /// <summary>Mantem o sublinhado do erro de engine no editor (dispatch ao UIThread).</summary>
        private void SubscribeEngineDiagnostics()
        {
            _engineDiagnosticsSubscription?.Dispose();
            if (vm == null) return;

            _engineDiagnosticsSubscription = vm.WhenAnyValue(x => x.EngineDiagnostics)
                .Subscribe(diagnostics =>
                {
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        _engineErrorRenderer.SetDiagnostics(diagnostics);
                    }
                    else
                    {
                        Dispatcher.UIThread.Post(() => _engineErrorRenderer.SetDiagnostics(diagnostics));
                    }
                });
        }

        private void SubscribeBlockHighlight()
        {
            _blockHighlightSubscription?.Dispose();
            if (vm == null) return;

            _blockHighlightSubscription = vm.WhenAnyValue(x => x.IsShowBlockGuides, x => x.IsShowBlockBackground)
                .Subscribe(_ =>
                {
                    // Before folding is installed there are no blocks to draw, so repainting the
                    // background would show nothing new.
                    if (_foldingManager == null) return;

                    editor.TextArea.TextView.InvalidateLayer(AvaloniaEdit.Rendering.KnownLayer.Background);
                });
        }

        private void SubscribeTextSigns()
        {
            _textSignsSubscription?.Dispose();
            if (vm == null) return;

            _textSignsSubscription = vm.WhenAnyValue(x => x.IsShowTextSigns)
                .Subscribe(show =>
                {
                    // These options are the shared instance assigned to the editor in
                    // AssociatedVM, so toggling them changes the editor that is showing.
                    _editorOptions.ShowEndOfLine = show;
                    _editorOptions.ShowSpaces = show;
                    _editorOptions.ShowTabs = show;
                });
        }

        /// <summary>Religa o documento do editor unico ao ViewModel da aba visivel.
        /// Chamado a cada troca de aba (AssociatedVM) - idempotente.</summary>
        private void SubscribeDocument()
        {
            _documentSubscription?.Dispose();
            _documentSubscription = null;

            if (vm?.DocumentEditor is not AvaloniaEditDocumentBusiness doc)
                return;

            _documentSubscription = doc.DocumentChanged.Subscribe(document =>
            {
                // Posted to the UI thread because DocumentChanged may be raised from elsewhere and
                // the editor may only be touched there.
                Dispatcher.UIThread.Post(() =>
                {
                    // The subscription can fire with the document already shown; reassigning it
                    // would raise the Document property change again and reinstall syntax and
                    // folding for nothing.
                    if (editor.Document == document)
                        return;

                    editor.Document = document;

                    // documento recolocado - reaplica o estado da aba na arvore atual
                    if (vm != null)
                    {
                        // A replaced document loses what the renderers showed, so the tab's
                        // diagnostics and agent-edited lines are pushed again from the view model.
                        _engineErrorRenderer.SetDiagnostics(vm.EngineDiagnostics);
                        _agentEditRenderer.SetLines(vm.AgentEditedLines);
                    }
                });
            });
        }
        protected override async Task<object> InteractionInvoke(char type, object parameters)
        {
            // The view model's requests (caret offset 'O', theme 'T', selection 'S', focus 'F') are answered by the
            // editor's handler, which moves the caret, the selection and the focus.
            return await OnRequestFromViewModelAsync(type, parameters);
        }


        private void UpadteSyntaxe()
        {
            if (editor.Document != null)
            {

                // Highlighting is installed only while the view is showing; the theme and folding
                // are applied either way.
                if (viewIsShowing)
                    InstallHighlight();

                vm.ThemeSyntaxeApply();
                ChangeThemeEditor(vm.EditorTheme);

                InstallFolding();
            }
        }

        private void InstallFolding()
        {
            if (editor.Document == null)
                return;

            // Reinstalling always tears down first, so repeated document swaps never stack several
            // folding managers or margins on one text area.
            UninstallFolding();

            _foldingManager = FoldingManager.Install(editor.TextArea);
            ReplaceFoldingMargin();
            ApplyBlockGuideTheme();
            UpdateFoldings();
        }

        private void UninstallFolding()
        {
            // Stopping the debounce timer keeps a pending tick from parsing against a manager that
            // is about to be uninstalled.
            _foldingUpdateTimer?.Stop();

            // Walking backwards lets RemoveAt run inside the loop without skipping the margin that
            // shifts into the freed index.
            for (int i = editor.TextArea.LeftMargins.Count - 1; i >= 0; i--)
            {
                if (editor.TextArea.LeftMargins[i] is PelreniaFoldingMargin)
                    editor.TextArea.LeftMargins.RemoveAt(i);
            }

            if (_foldingManager == null)
                return;

            FoldingManager.Uninstall(_foldingManager);
            _foldingManager = null;
        }

        private void ReplaceFoldingMargin()
        {
            var leftMargins = editor.TextArea.LeftMargins;

            for (int i = 0; i < leftMargins.Count; i++)
            {
                // Only a stock FoldingMargin is swapped; one that is already a
                // PelreniaFoldingMargin is left alone, so calling this twice changes nothing.
                if (leftMargins[i] is not FoldingMargin oldMargin || oldMargin is PelreniaFoldingMargin)
                    continue;

                leftMargins.RemoveAt(i);
                // The replacement goes in at the same index so the margin order beside line
                // numbers stays as FoldingManager.Install laid it out, and it keeps the same
                // manager.
                leftMargins.Insert(i, new PelreniaFoldingMargin
                {
                    FoldingManager = oldMargin.FoldingManager,
                });
                // Only the first stock folding margin is replaced.
                break;
            }
        }

        private void UpdateFoldings()
        {
            if (_foldingManager == null || editor.Document == null)
                return;

            try
            {
                // The same block list feeds both the fold markers and the block guide renderer, so
                // guides and folds always describe one parse of the text.
                var blocks = _foldingStrategy.GetBlocks(editor.Document);

                _foldingManager.UpdateFoldings(
                    _foldingStrategy.ToFoldings(blocks),
                    firstErrorOffset: -1);

                _blockGuideRenderer?.UpdateBlocks(blocks);
                // Guides and block backgrounds are drawn on the background layer, which does not
                // repaint by itself when only the block list changes.
                editor.TextArea.TextView.InvalidateLayer(AvaloniaEdit.Rendering.KnownLayer.Background);
            }
            catch (Exception)
            {
            }
        }
    }
}
