/*
 * Builds the settings page's whole control tree in code and binds its controls by property path to
 * the SettingsViewModel data context. PopulateLayout sets up the shared text styles, the restart
 * notice and a scrollable stack of grouped setting rows. The small static helpers build the
 * repeated pieces: labelled rows, toggles, combo boxes, command buttons and colour swatches.
 * BindResource keeps theme brushes live, while FindStaticResource reads icon geometry once. The
 * controls that carry names are collected in a local NameScope, which is attached to the view and
 * sealed only after every control has been created.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using ViewModelsMain = Brivirel.ViewModels.Main;

namespace Brivirel.Views.Main
{
    public partial class SettingsView : Brivirel.CustomControls.UserControlViewModelInterface<ViewModelsMain.SettingsViewModel>
    {
        /// <summary>
        /// Meant to run once per view. It replaces view.Content with a newly built panel. A second
        /// run would also Add the converter key to view.Resources again, and the dictionary's Add
        /// throws on a key that is already present. The only part of the view it reads is its
        /// resources, through FindStaticResource.
        /// </summary>
        private static void PopulateLayout(SettingsView view)
        {
            // Names are registered here as controls are built. The scope is attached to the view
            // and completed only at the end, so lookups by name see the finished set.
            var nameScope = new NameScope();

            // The view supplies only the top and left offset. The right and bottom edges get their
            // space from the inner StackPanel's margin.
            view.Margin = new Thickness(8, 8, 0, 0);

            // One converter instance serves two uses: it is published in the view's resources
            // under a key, and it is also handed straight to the ColorView binding further down.
            var colorConverter = new Brivirel.Converters.ColorAvaloniaArrayByteConverter();
            view.Resources.Add("ColorAvaloniaArrayByteConverter", colorConverter);

            var panel = new Panel();
            view.Content = panel;

            // Styles added to the root panel apply to all of its descendants, including the
            // TextBlocks that CreateGroupTitle tags with this class. The top margin of 24 is what
            // visually separates one group from the previous group's last row.
            var groupTitleStyle = new Style(x => x.OfType<TextBlock>().Class("groupTitle"));
            groupTitleStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(4, 24, 4, 0)));
            // A DynamicResourceExtension in a setter makes the font size follow the resource
            // whenever it changes. A value copied once would not follow later changes.
            groupTitleStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, new DynamicResourceExtension("Brivirel.Font.Subtitle")));
            groupTitleStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            panel.Styles.Add(groupTitleStyle);

            var groupDescriptionStyle = new Style(x => x.OfType<TextBlock>().Class("groupDescription"));
            groupDescriptionStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(4, 0, 4, 8)));
            groupDescriptionStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, new DynamicResourceExtension("Brivirel.Font.Caption")));
            groupDescriptionStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.TextMuted")));
            groupDescriptionStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            panel.Styles.Add(groupDescriptionStyle);

            // The selector matches only TextBlocks that are direct children of a DockPanel. That
            // covers the row labels from CreateLabel and the hand-built custom colour label. It
            // misses swatch captions, which sit in a Border, and the notice text, which sits in a
            // Grid. A local Margin on such a label would override this style.
            var rowLabelStyle = new Style(x => x.OfType<DockPanel>().Child().OfType<TextBlock>());
            rowLabelStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(4, 4, 16, 4)));
            panel.Styles.Add(rowLabelStyle);

            // With horizontal scrolling disabled, the content is measured at the viewport's width.
            // Wrapping descriptions and the notice text therefore wrap instead of widening the
            // page.
            var scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            panel.Children.Add(scrollViewer);

            // Combined with the view's margin, the left edge sits 8 + 8 = 16 from the view and the
            // right edge sits 0 + 16 = 16, so both sides match.
            var content = new StackPanel
            {
                Margin = new Thickness(8, 8, 16, 16),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Orientation = Orientation.Vertical,
                Spacing = 4
            };
            scrollViewer.Content = content;

            // Restart notice
            var restartNotice = new Border
            {
                Name = "restartNotice",
                Padding = new Thickness(8, 4, 8, 4)
            };
            // The registered name matches the Name set just above. Registering the same name twice
            // in one scope is rejected.
            nameScope.Register("restartNotice", restartNotice);
            // BindResource is used instead of a one-time lookup, so these brushes and radii update
            // when the resource changes, for example on a theme switch.
            BindResource(restartNotice, Border.BackgroundProperty, "Brivirel.Brush.AccentSubtle");
            BindResource(restartNotice, Border.CornerRadiusProperty, "Brivirel.Radius.Control");
            // The notice shows whenever RestartNotice is non-null. The Restart button has
            // its own visibility flag (CanRestartNow), so a message can appear without
            // the button.
            restartNotice.Bind(Visual.IsVisibleProperty, new Binding("RestartNotice") { Converter = ObjectConverters.IsNotNull });
            content.Children.Add(restartNotice);

            // The Auto columns keep the icon and the buttons at their natural width. The star
            // column gives the message all the width that remains, so a long message wraps instead
            // of pushing the buttons out.
            var noticeGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            restartNotice.Child = noticeGrid;

            // The icon geometry is read once by FindStaticResource. If the key is missing or the
            // resource is not a Geometry, the `as` cast leaves Data null and the icon draws
            // nothing.
            var infoIcon = new PathIcon
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Data = FindStaticResource(view, "icon_info") as Geometry
            };
            BindResource(infoIcon, TemplatedControl.ForegroundProperty, "Brivirel.Brush.Info");
            noticeGrid.Children.Add(infoIcon);

            var noticeText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(noticeText, 1);
            // The text binds to the same RestartNotice property as the border's visibility, so the
            // notice is visible exactly when it has a message to show.
            noticeText.Bind(TextBlock.TextProperty, new Binding("RestartNotice"));
            noticeGrid.Children.Add(noticeText);

            var noticeButtons = new StackPanel
            {
                Margin = new Thickness(8, 0, 0, 0),
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            Grid.SetColumn(noticeButtons, 2);
            noticeGrid.Children.Add(noticeButtons);

            // This button gets the same secondary class and command binding that
            // CreateCommandButton gives, but it has no tooltip and carries its own visibility
            // binding.
            var restartButton = new Button { Content = "Restart now" };
            restartButton.Classes.Add("secondary");
            restartButton.Bind(Button.CommandProperty, new Binding("RestartNowCommand"));
            restartButton.Bind(Visual.IsVisibleProperty, new Binding("CanRestartNow"));
            noticeButtons.Children.Add(restartButton);

            var closeNoticeButton = new Button
            {
                Content = new PathIcon
                {
                    Width = 12,
                    Height = 12,
                    Data = FindStaticResource(view, "icon_close") as Geometry
                }
            };
            // The button's only content is an icon, so the automation name and the tooltip are the
            // only text that describe it.
            AutomationProperties.SetName(closeNoticeButton, "Close");
            closeNoticeButton.Classes.Add("subtle");
            closeNoticeButton.Bind(Button.CommandProperty, new Binding("DismissRestartNoticeCommand"));
            ToolTip.SetTip(closeNoticeButton, "Close");
            noticeButtons.Children.Add(closeNoticeButton);

            // Appearance
            content.Children.Add(CreateGroupTitle("Appearance"));
            content.Children.Add(CreateGroupDescription("How Brivirel looks: theme, accent color, translucency and animations."));

            // CreateComboBox binds only ItemsSource. Each caller adds its own selection binding,
            // by index or by item, depending on what the view model stores.
            var themeComboBox = CreateComboBox("Theme", "ThemeList");
            // This binds by index, so ThemeIndex must follow the order of the ThemeList
            // collection. Reordering that collection changes which theme an index means.
            themeComboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("ThemeIndex"));
            content.Children.Add(CreateItem("Theme", themeComboBox));

            // The header row shows a 32×32 preview of the current accent. Its background uses the
            // same resource key as the large Base swatch in the palette, so the two always show
            // the same brush.
            var accentExpander = new Expander();
            accentExpander.Classes.Add("items");
            content.Children.Add(accentExpander);

            var accentPreview = new Border
            {
                Width = 32,
                Height = 32
            };
            BindResource(accentPreview, Border.BackgroundProperty, "Brivirel.Brush.AccentPalette.Base");
            BindResource(accentPreview, Border.CornerRadiusProperty, "Brivirel.Radius.Control");
            accentExpander.Header = CreateRow("Accent color", accentPreview);

            var accentContent = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Orientation = Orientation.Vertical,
                Spacing = 4
            };
            accentExpander.Content = accentContent;

            // CreateItem returns the wrapping ContentControl. Binding visibility on that wrapper
            // hides the label and the toggle together.
            var accentSourceItem = CreateItem(
                "Source",
                CreateToggle("Accent color source", "IsCustomAccent", "System", "Custom"),
                "System follows the accent color of the operating system. Custom uses the color you pick below.");
            // The Source toggle is hidden when CanSystemColor is false, while the custom
            // color row still follows IsCustomAccent.
            accentSourceItem.Bind(Visual.IsVisibleProperty, new Binding("CanSystemColor"));
            accentContent.Children.Add(accentSourceItem);

            // This row is built by hand because it holds two right-docked controls. Right-docked
            // children stack inward from the right edge in the order they are added, so the
            // Default button sits at the far right and the colour view sits just to its left.
            var customColorRow = new DockPanel();
            var customColorLabel = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Custom color"
            };
            DockPanel.SetDock(customColorLabel, Dock.Left);
            customColorRow.Children.Add(customColorLabel);

            var defaultAccentButton = CreateCommandButton("Default", "DefaultColorCommand", "Go back to the default Brivirel blue");
            defaultAccentButton.Margin = new Thickness(4);
            DockPanel.SetDock(defaultAccentButton, Dock.Right);
            customColorRow.Children.Add(defaultAccentButton);

            // Turning alpha off keeps the picker to opaque colours. As the DockPanel's last child
            // the view would otherwise fill the leftover space, but right alignment keeps it at
            // its natural width.
            var colorView = new ColorView
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                IsAlphaEnabled = false
            };
            DockPanel.SetDock(colorView, Dock.Right);
            // Enabling the picker and showing its row both depend on IsCustomAccent.
            colorView.Bind(InputElement.IsEnabledProperty, new Binding("IsCustomAccent"));
            // The binding is two-way through the converter. Colours the user picks are converted
            // and written back to CustomAccentColor, and changes from the view model are converted
            // into the picker's Color.
            colorView.Bind(ColorView.ColorProperty, new Binding("CustomAccentColor")
            {
                Converter = colorConverter,
                Mode = BindingMode.TwoWay
            });
            customColorRow.Children.Add(colorView);

            var customColorItem = new ContentControl { Content = customColorRow };
            customColorItem.Classes.Add("items");
            customColorItem.Bind(Visual.IsVisibleProperty, new Binding("IsCustomAccent"));
            accentContent.Children.Add(customColorItem);

            // Layout: the Base swatch fills row 0 across both columns. The Light shades occupy
            // column 0 and the Dark shades column 1, each in rows 1 to 3.
            var palette = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                RowDefinitions = new RowDefinitions("*,*,*,*")
            };

            // With no explicit row or column, the swatch lands in row 0, column 0. Since no width
            // is set, it stretches across both 96-wide columns, making it 192 wide.
            var baseSwatch = CreateSwatch("Brivirel.Brush.AccentPalette.Base", "Accent color");
            Grid.SetColumnSpan(baseSwatch, 2);
            baseSwatch.Height = 48;
            palette.Children.Add(baseSwatch);
            // Each palette swatch is 96×48. The grid therefore ends up 2 × 96 = 192 wide and 4 ×
            // 48 = 192 high, and the grid's centre alignment keeps that block in the middle of the
            // expander.
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Light1", "Light 1", 1, 0));
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Light2", "Light 2", 2, 0));
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Light3", "Light 3", 3, 0));
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Dark1", "Dark 1", 1, 1));
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Dark2", "Dark 2", 2, 1));
            palette.Children.Add(CreatePaletteSwatch("Brivirel.Brush.AccentPalette.Dark3", "Dark 3", 3, 1));

            var paletteItem = new ContentControl { Content = palette };
            paletteItem.Classes.Add("items");
            paletteItem.Bind(Visual.IsVisibleProperty, new Binding("ShowColorsGrid"));
            accentContent.Children.Add(paletteItem);

            // The toggle is both named and registered so it can be found by name once the scope is
            // attached to the view. The "items" wrapper from CreateItem stays unnamed.
            var toggleTransparency = CreateToggle("Translucent window", "IsTransparent", "Off", "On");
            toggleTransparency.Name = "toggleTransparency";
            nameScope.Register("toggleTransparency", toggleTransparency);
            var transparencyItem = CreateItem(
                "Translucent window",
                toggleTransparency,
                "Let the desktop show through the side panel, tinted with the accent color. Off: an opaque window.");
            // The translucency row is shown only when CanTransparency is true.
            transparencyItem.Bind(Visual.IsVisibleProperty, new Binding("CanTransparency"));
            content.Children.Add(transparencyItem);

            content.Children.Add(CreateItem(
                "Reduce motion",
                CreateToggle("Reduce motion", "ReduceMotion", "Off", "On"),
                "Turn off the animations of the app. Windows can also turn them off for every app."));

            // Layout
            content.Children.Add(CreateGroupTitle("Layout"));
            content.Children.Add(CreateGroupDescription("Where the side panel sits and how pages show their title."));

            var sidePanelComboBox = CreateComboBox("Side panel", "PaneMenuList");
            // Unlike the theme and app update boxes, this one binds the selected item itself, so
            // its value must be one of the PaneMenuList entries.
            sidePanelComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("PaneMenuModel"));
            content.Children.Add(CreateItem(
                "Side panel",
                sidePanelComboBox,
                "Auto puts the panel on the left in a wide window and on top in a narrow one."));

            // Only this toggle passes TwoWay explicitly. The others pass Default, which leaves the
            // binding direction to IsChecked's own default mode.
            content.Children.Add(CreateItem(
                "Title in page",
                CreateToggle("Title in page", "IsTitlePage", mode: BindingMode.TwoWay),
                "Show the name of the page at the top of each page."));

            // Refinement
            content.Children.Add(CreateGroupTitle("Refinement"));
            content.Children.Add(CreateGroupDescription("What Telchar may do on its own, and when the text is shown before it goes into the model."));

            // The toggles in this group pass no Off/On text, so each one shows the ToggleSwitch's
            // own content.
            content.Children.Add(CreateItem(
                "Allow Telchar to modify the model",
                CreateToggle("Allow Telchar to modify the model", "IsTelcharAllowEditModel"),
                "Telchar may add, remove and change lines of the model after it refines."));

            content.Children.Add(CreateItem(
                "Process preferred orientation",
                CreateToggle("Process preferred orientation", "IsTelcharProcessPreferredOrientation"),
                "Telchar looks for preferred orientation in each crystalline phase and corrects it with spherical harmonics."));

            content.Children.Add(CreateItem(
                "Run final Marathon",
                CreateToggle("Run final Marathon", "IsTelcharRunFinalMarathon"),
                "Telchar ends with a Marathon over every freed parameter; off, the result comes sooner."));

            content.Children.Add(CreateItem(
                "Enforce physical Uiso and Uanis range",
                CreateToggle("Enforce physical Uiso and Uanis range", "IsTelcharEnforcePhysicalDisplacement"),
                "Telchar keeps Uiso and Uanis inside a physically acceptable range; off, they stay as refined."));

            content.Children.Add(CreateItem(
                "Convert Uiso to Uanis",
                CreateToggle("Convert Uiso to Uanis", "IsTelcharConvertUisoToUanis"),
                "As the last step, Telchar tries Uanis in place of Uiso and keeps it only if the fit does not get worse."));

            content.Children.Add(CreateItem(
                "Preview before Use in model",
                CreateToggle("Preview before Use in model", "PreviewUseInModel"),
                "Show the text before a data file goes into the model."));

            content.Children.Add(CreateItem(
                "Preview before Add phase to model",
                CreateToggle("Preview before Add phase to model", "PreviewAddPhaseToModel"),
                "Show the text before a phase goes into the model."));

            content.Children.Add(CreateItem(
                "Preview before Apply to model",
                CreateToggle("Preview before Apply to model", "PreviewApplyToModel"),
                "Show the text before a processing step or the diffractometer goes into the model."));

            // Updates and privacy
            content.Children.Add(CreateGroupTitle("Updates and privacy"));
            content.Children.Add(CreateGroupDescription("How Brivirel updates itself and what it sends when something goes wrong."));

            var appUpdateComboBox = CreateComboBox("App update", "AppUpdateModeList");
            // This binds by index into AppUpdateModeList, so the order of that collection decides
            // what each stored index means.
            appUpdateComboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("AppUpdateModeIndex"));
            var appUpdateItem = CreateItem(
                "App update",
                appUpdateComboBox,
                "Always installs updates on the next start, Ask before asks first, Never leaves the installed version. Takes effect the next time Brivirel starts.");
            // The app update row is shown only when ShowAppUpdateSettings is true.
            appUpdateItem.Bind(Visual.IsVisibleProperty, new Binding("ShowAppUpdateSettings"));
            content.Children.Add(appUpdateItem);

            // CreateRow puts the tooltip on the whole DockPanel, so this long text appears when
            // the pointer rests anywhere on the row, not just on the toggle.
            content.Children.Add(CreateItem(
                "Send anonymous diagnostic reports",
                CreateToggle("Send anonymous diagnostic reports", "IsTelemetryEnabled"),
                "Send anonymous crash diagnostics to help fix bugs. A report carries the error, the program and OS versions, and file paths cut down to the app folders and the file extension. Your machine name, user name and e-mail are replaced by placeholders and project, work and file names are removed from paths, though a name quoted in a short error message may still pass; no location is derived from your IP address. See the privacy policy in About."));

            // Advanced
            content.Children.Add(CreateGroupTitle("Advanced"));
            content.Children.Add(CreateGroupDescription("Keyboard shortcuts, the AI assistant, and putting settings or tutorials back to their defaults."));

            // CreateItem passes this button to CreateRow, which forces right alignment and docking
            // on it. Any alignment set before that call would be overwritten.
            var btKeyboardShortcuts = CreateCommandButton("Open in Help", "KeyboardShortcutsCommand", "The list of every shortcut, in the Help page");
            btKeyboardShortcuts.Name = "btKeyboardShortcuts";
            nameScope.Register("btKeyboardShortcuts", btKeyboardShortcuts);
            content.Children.Add(CreateItem("Keyboard shortcuts", btKeyboardShortcuts));

            content.Children.Add(CreateItem(
                "Follow the assistant",
                CreateToggle("Follow the assistant", "FollowAssistant"),
                "When an AI agent changes one of your works, Brivirel opens that work and highlights the lines it edited. Off, a notice says what the agent did, with a link to the work. Default: off."));

            // The consequences of the command are described in the tooltip, which is the only
            // description this button has on the page.
            var btReset = CreateCommandButton("Reset settings", "ResetSettingsCommand", "Every setting goes back to its default and Brivirel restarts. Your works, projects and the library are not changed.");
            btReset.Name = "btReset";
            nameScope.Register("btReset", btReset);
            content.Children.Add(CreateItem("Settings", btReset));

            var btRebuildTutorials = CreateCommandButton("Rebuild tutorials", "RebuildTutorialsCommand", "The tutorial works in the library are written again; changes you made to them are lost. Your other works are not changed.");
            btRebuildTutorials.Name = "btRebuildTutorials";
            nameScope.Register("btRebuildTutorials", btRebuildTutorials);
            content.Children.Add(CreateItem("Pelrenia tutorials", btRebuildTutorials));

            // The agent controls are added straight to the stack and not through CreateItem. They
            // therefore lack the "items" class and stay centred instead of forming a
            // label-and-control row.
            var agentSetup = new StackPanel
            {
                Margin = new Thickness(4),
                HorizontalAlignment = HorizontalAlignment.Center,
                Spacing = 4
            };
            // The agent setup controls appear only while ModeDev is true.
            agentSetup.Bind(Visual.IsVisibleProperty, new Binding("ModeDev"));
            content.Children.Add(agentSetup);

            // A plain CheckBox is used here instead of a ToggleSwitch. Its IsChecked binding uses
            // the property's default binding mode.
            var allowDeleteAndMove = new CheckBox
            {
                Content = "Allow the agent to delete and move works (each one still asks you to confirm)"
            };
            allowDeleteAndMove.Bind(ToggleButton.IsCheckedProperty, new Binding("AllowAgentToManageWorks"));
            ToolTip.SetTip(allowDeleteAndMove, "Unchecked, the setup takes this permission away from the agent");
            agentSetup.Children.Add(allowDeleteAndMove);

            var installAgentButton = CreateCommandButton(
                "Install the AI agent (dev)",
                "InstallAgentCommand",
                "Runs PelreniaAgent.exe --agent-setup from %LOCALAPPDATA%\\PelreniaAgentDev in a console window");
            // This button never goes through CreateRow, so the centre alignment set here survives.
            installAgentButton.HorizontalAlignment = HorizontalAlignment.Center;
            agentSetup.Children.Add(installAgentButton);

            // The scope is attached first and sealed second. After Complete, further Register
            // calls on this scope are refused, so every named control must already be registered
            // by this point.
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// The view's own resource lookup is tried first. If that fails, the application's
        /// resources are asked. With no application or no match, the result is null. The value is
        /// read once, so later resource changes are not picked up.
        /// </summary>
        private static object? FindStaticResource(SettingsView view, string key)
        {
            return view.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);
        }

        /// <summary>
        /// GetResourceObservable produces the resource's current value and fires again whenever the
        /// resource changes under that key. The bound property therefore tracks theme switches
        /// without any code being re-run.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }

        /// <summary>
        /// The "groupTitle" class is what the matching style in PopulateLayout selects. Without it,
        /// the title would get none of the margin, size or weight.
        /// </summary>
        private static TextBlock CreateGroupTitle(string text)
        {
            var title = new TextBlock { Text = text };
            title.Classes.Add("groupTitle");
            return title;
        }

        /// <summary>
        /// The "groupDescription" style supplies wrapping, the muted brush and the caption size.
        /// This method sets only the text and the class.
        /// </summary>
        private static TextBlock CreateGroupDescription(string text)
        {
            var description = new TextBlock { Text = text };
            description.Classes.Add("groupDescription");
            return description;
        }

        /// <summary>
        /// No margin is set locally, so the label takes the DockPanel-child TextBlock style, with a
        /// 16 gap on its right. Left docking puts it ahead of whatever control shares the row.
        /// </summary>
        private static TextBlock CreateLabel(string text)
        {
            var label = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Text = text
            };
            DockPanel.SetDock(label, Dock.Left);
            return label;
        }

        /// <summary>
        /// The label is added first and the setting last. As the DockPanel's last child, the
        /// setting receives all the remaining width. When toolTip is null, no tooltip is attached
        /// at all.
        /// </summary>
        private static DockPanel CreateRow(string label, Control setting, string? toolTip = null)
        {
            var row = new DockPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
            if (toolTip != null)
                ToolTip.SetTip(row, toolTip);

            row.Children.Add(CreateLabel(label));

            // These assignments overwrite whatever alignment the caller set. Right alignment keeps
            // the last child at its natural size against the right edge, instead of stretched
            // across the leftover space.
            setting.HorizontalAlignment = HorizontalAlignment.Right;
            setting.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(setting, Dock.Right);
            row.Children.Add(setting);

            return row;
        }

        /// <summary>
        /// The row is wrapped in a ContentControl tagged "items", the same class given to the
        /// hand-built wrappers. Visibility bindings placed on the returned wrapper hide the whole
        /// row.
        /// </summary>
        private static ContentControl CreateItem(string label, Control setting, string? toolTip = null)
        {
            var item = new ContentControl { Content = CreateRow(label, setting, toolTip) };
            item.Classes.Add("items");
            return item;
        }

        /// <summary>
        /// The automation name is always set, which gives screen readers a name even though the
        /// visible label belongs to the row. A null offContent or onContent leaves that side at the
        /// control's own default content.
        /// </summary>
        private static ToggleSwitch CreateToggle(string automationName, string path, string? offContent = null, string? onContent = null, BindingMode mode = BindingMode.Default)
        {
            var toggle = new ToggleSwitch();
            AutomationProperties.SetName(toggle, automationName);
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = mode });
            if (offContent != null)
                toggle.OffContent = offContent;
            if (onContent != null)
                toggle.OnContent = onContent;
            return toggle;
        }

        /// <summary>
        /// Only the items source is bound here. Selection is left to the caller, because some boxes
        /// bind SelectedIndex and others bind SelectedItem.
        /// </summary>
        private static ComboBox CreateComboBox(string automationName, string itemsPath)
        {
            var comboBox = new ComboBox();
            AutomationProperties.SetName(comboBox, automationName);
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            return comboBox;
        }

        /// <summary>
        /// Every button built here gets the "secondary" class, a command bound by path against the
        /// data context, and a tooltip. The tooltip is required, never optional.
        /// </summary>
        private static Button CreateCommandButton(string content, string commandPath, string toolTip)
        {
            var button = new Button { Content = content };
            button.Classes.Add("secondary");
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            ToolTip.SetTip(button, toolTip);
            return button;
        }

        /// <summary>
        /// The swatch gets no size here, so the size comes from the caller or from the layout. The
        /// caption uses the OnAccent brush so it stays readable on top of the accent shade.
        /// </summary>
        private static Border CreateSwatch(string resourceKey, string text)
        {
            var swatch = new Border();
            BindResource(swatch, Border.BackgroundProperty, resourceKey);

            var caption = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Text = text
            };
            BindResource(caption, TextBlock.ForegroundProperty, "Brivirel.Brush.OnAccent");
            swatch.Child = caption;

            return swatch;
        }

        /// <summary>
        /// This helper places a swatch in a grid cell and fixes it at 96×48. For example, row 2 and
        /// column 1 puts Dark 2 in the middle of the right column.
        /// </summary>
        private static Border CreatePaletteSwatch(string resourceKey, string text, int row, int column)
        {
            var swatch = CreateSwatch(resourceKey, text);
            Grid.SetRow(swatch, row);
            Grid.SetColumn(swatch, column);
            swatch.Width = 96;
            swatch.Height = 48;
            return swatch;
        }
    }
}
