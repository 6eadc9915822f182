/*
 * Wraps an AvaloniaEdit TextEditor in a control whose styled properties drive it.
 * OnPropertyChanged sends each change to the right step: loading the text or file, choosing a
 * TextMate grammar, switching between the light and dark theme, wrapping, read-only state or the
 * tool bar. Text flows both ways. A new Text or FilePath is written into the editor under the
 * loading flag, and the editor's own edits go back to Text through SetCurrentValue. The TextMate
 * installation and registry are made once in the constructor and shared by the grammar and theme
 * methods, so TextMate must be installed before ApplyTheme first runs.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.TextMate;
using TextMateModels = global::TextMate.Models;

namespace SolteLin
{
    /// <summary>
    /// A text editor with TextMate colouring: it shows Text, or the file at FilePath, coloured by the
    /// grammar of Extension (else of the file's extension). IsEditing allows changes, IsWrap wraps
    /// lines, EditorTheme true colours it dark. The tool bar copies the text, wraps lines and, while
    /// editing a file, saves it.
    /// </summary>
    public class GOSTextEditor : UserControl
    {
        /// <summary>
        /// Two-way by default, so text typed into the editor reaches a bound source without any
        /// setup on the binding.
        /// </summary>
        public static readonly StyledProperty<string?> TextProperty =
            AvaloniaProperty.Register<GOSTextEditor, string?>(nameof(Text), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<string?> FilePathProperty =
            AvaloniaProperty.Register<GOSTextEditor, string?>(nameof(FilePath));

        public static readonly StyledProperty<string?> ExtensionProperty =
            AvaloniaProperty.Register<GOSTextEditor, string?>(nameof(Extension));

        public static readonly StyledProperty<bool> IsEditingProperty =
            AvaloniaProperty.Register<GOSTextEditor, bool>(nameof(IsEditing));

        /// <summary>
        /// Two-way so the Wrap toggle, which works by setting IsWrap, also updates a bound source.
        /// </summary>
        public static readonly StyledProperty<bool> IsWrapProperty =
            AvaloniaProperty.Register<GOSTextEditor, bool>(nameof(IsWrap), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> ShowToolBarProperty =
            AvaloniaProperty.Register<GOSTextEditor, bool>(nameof(ShowToolBar));

        public static readonly StyledProperty<bool> EditorThemeProperty =
            AvaloniaProperty.Register<GOSTextEditor, bool>(nameof(EditorTheme));

        public string? Text { get => GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string? FilePath { get => GetValue(FilePathProperty); set => SetValue(FilePathProperty, value); }
        public string? Extension { get => GetValue(ExtensionProperty); set => SetValue(ExtensionProperty, value); }
        public bool IsEditing { get => GetValue(IsEditingProperty); set => SetValue(IsEditingProperty, value); }
        public bool IsWrap { get => GetValue(IsWrapProperty); set => SetValue(IsWrapProperty, value); }
        public bool ShowToolBar { get => GetValue(ShowToolBarProperty); set => SetValue(ShowToolBarProperty, value); }
        public bool EditorTheme { get => GetValue(EditorThemeProperty); set => SetValue(EditorThemeProperty, value); }

        /// <summary>
        /// Starts read-only, and stays so until IsEditing changes to true in OnPropertyChanged.
        /// </summary>
        private readonly TextEditor editor = new()
        {
            ShowLineNumbers = true,
            IsReadOnly = true,
            FontFamily = new FontFamily("Cascadia Code,Consolas,Menlo,DejaVu Sans Mono,monospace")
        };
        /// <summary>
        /// Hidden until ShowToolBar becomes true.
        /// </summary>
        private readonly StackPanel toolBar = new() { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, 0, 0, 4), IsVisible = false };
        /// <summary>
        /// Enabled only while IsEditing is true and FilePath is not empty, as set at the end of
        /// OnPropertyChanged.
        /// </summary>
        private readonly Button saveButton = new() { Content = "Save", IsEnabled = false };
        private readonly ToggleButton wrapButton = new() { Content = "Wrap" };
        /// <summary>
        /// The theme given here is only the starting one; ApplyTheme loads light or dark from this
        /// registry on each EditorTheme change.
        /// </summary>
        private readonly TextMateModels.RegistryOptions registry = new(TextMateModels.ThemeName.LightPlus);
        private readonly AvaloniaEdit.TextMate.TextMate.Installation textMate;

        /// <summary>Set while the editor's text is written from Text or the file, so that text is not sent back.</summary>
        private bool loading;

        public GOSTextEditor()
        {
            // Must come before ApplyTheme and ApplyGrammar, which both work through this
            // installation.
            textMate = editor.InstallTextMate(registry);

            Button copyButton = new() { Content = "Copy" };
            copyButton.Click += async (_, _) =>
            {
                // Without a top level, as before the control is attached to a window, Copy does
                // nothing.
                if (TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard)
                    await clipboard.SetValueAsync(Avalonia.Input.DataFormat.Text, editor.Text);
            };
            // Saves the editor's current text, not Text, to FilePath; the button is only enabled
            // when FilePath is not empty.
            saveButton.Click += async (_, _) => await File.WriteAllTextAsync(FilePath!, editor.Text);
            // Hands the toggle state to IsWrap. OnPropertyChanged then sets WordWrap and puts the
            // same value back on the toggle, which changes nothing and so raises no second event.
            wrapButton.IsCheckedChanged += (_, _) => IsWrap = wrapButton.IsChecked == true;
            toolBar.Children.AddRange([copyButton, wrapButton, saveButton]);

            editor.TextChanged += (_, _) =>
            {
                // Writes made by Load are skipped. SetCurrentValue updates Text while keeping any
                // binding on it.
                if (!loading)
                    SetCurrentValue(TextProperty, editor.Text);
            };

            DockPanel.SetDock(toolBar, Dock.Top);
            Content = new DockPanel { Children = { toolBar, editor } };
            ApplyTheme();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // The comparison with editor.Text stops a value that the editor just sent up through
            // its TextChanged handler from being loaded back into it.
            if (change.Property == TextProperty && !loading && editor.Text != Text)
                Load(Text);
            else if (change.Property == FilePathProperty)
            {
                // A missing file or a null FilePath shows empty text instead of throwing.
                Load(File.Exists(FilePath) ? File.ReadAllText(FilePath) : string.Empty);
                // With Extension empty, the grammar follows the new file's extension.
                ApplyGrammar();
            }
            else if (change.Property == ExtensionProperty)
                ApplyGrammar();
            else if (change.Property == EditorThemeProperty)
                ApplyTheme();
            else if (change.Property == IsWrapProperty)
            {
                editor.WordWrap = IsWrap;
                wrapButton.IsChecked = IsWrap;
            }
            else if (change.Property == ShowToolBarProperty)
                toolBar.IsVisible = ShowToolBar;

            // Kept outside the else chain because a FilePath change also decides whether Save can
            // be enabled.
            if (change.Property == IsEditingProperty || change.Property == FilePathProperty)
            {
                editor.IsReadOnly = !IsEditing;
                saveButton.IsEnabled = IsEditing && !string.IsNullOrEmpty(FilePath);
            }
        }

        private void Load(string? text)
        {
            // The flag makes the TextChanged handler skip this write; finally clears it even if
            // the assignment throws.
            loading = true;
            try
            {
                editor.Text = text ?? string.Empty;
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>"sin", ".sin" and a file "x.sin" all choose the Pelrenia grammar; an unknown extension leaves the text plain.</summary>
        private void ApplyGrammar()
        {
            // An explicit Extension wins. Otherwise Path.GetExtension gives the file's extension
            // with its dot, for example ".json" for "data/run.json".
            string? extension = string.IsNullOrEmpty(Extension) ? Path.GetExtension(FilePath) : Extension;
            // With no extension at all, the current grammar is left as it is.
            if (string.IsNullOrEmpty(extension))
                return;
            // Adds the leading dot the registry lookup expects, so "sin" and ".sin" look up the
            // same key.
            if (registry.GetLanguageByExtension(extension.StartsWith('.') ? extension : "." + extension) is { } language)
                textMate.SetGrammar(registry.GetScopeByLanguageId(language.Id));
        }

        private void ApplyTheme()
        {
            // Reloads the whole theme from the registry each time EditorTheme changes.
            textMate.SetTheme(registry.LoadTheme(EditorTheme ? TextMateModels.ThemeName.DarkPlus : TextMateModels.ThemeName.LightPlus));
            // The editor takes the theme's own background and text colours.
            if (textMate.TryGetThemeColor("editor.background", out string? background) && Color.TryParse(background, out Color back))
                editor.Background = new SolidColorBrush(back);
            // A colour the theme lacks, or one that does not parse, leaves the editor's previous
            // brush in place.
            if (textMate.TryGetThemeColor("editor.foreground", out string? foreground) && Color.TryParse(foreground, out Color fore))
                editor.Foreground = new SolidColorBrush(fore);
        }
    }
}
