/*
 * Builds the reflection explorer in code: a 320-pixel scrolling column of controls and a
 * star-sized view area. Both show templates picked by the type of CurrentPage, and visibility
 * follows the selected choice, the structure's atoms and the detached-window state.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Brivirel.Converters;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results.Reflection;
using Viewer3D.Crystal;

namespace Brivirel.Views.Results.Reflection
{
    public partial class ReflectionExplorerView : UserControl
    {
        #region Avalonia

        /// <summary>
        /// Names go into one NameScope, which is attached and completed only after the whole tree
        /// is built.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            T Named<T>(T element, string name) where T : StyledElement
            {
                element.Name = name;
                nameScope.Register(name, element);
                return element;
            }

            Styles.Add(new Style(x => x.OfType<TabStrip>().Name("viewSelector").Descendant().OfType<TabStripItem>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.FontSizeProperty, new DynamicResourceExtension("Brivirel.Font.Body")),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 0, 12, 0)),
                    new Setter(Layoutable.MinHeightProperty, 32d)
                }
            });

            KeyBindings.Add(new KeyBinding
            {
                Gesture = KeyGesture.Parse("Escape"),
                [!KeyBinding.CommandProperty] = new Binding("ExitFocusCommand")
            });

            var explorerLayout = Named(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(320, GridUnitType.Pixel)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                }
            }, "explorerLayout");
            Content = explorerLayout;

            // Side panel with the reflection and plane controls
            var controlsPanel = new StackPanel
            {
                Spacing = 8,
                Margin = new Thickness(0, 0, 16, 0)
            };

            controlsPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Summary"),
                [!Visual.IsVisibleProperty] = new Binding("SelectedChoice") { Converter = ObjectConverters.IsNotNull }
            }, "summaryText"));

            controlsPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                [!TextBlock.TextProperty] = new Binding("SelectedChoice.FitSummary") { FallbackValue = null },
                [!Visual.IsVisibleProperty] = new Binding("SelectedChoice") { Converter = ObjectConverters.IsNotNull }
            }, "fitText"));

            controlsPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                [!TextBlock.TextProperty] = new Binding("StructureFactorNote"),
                [!TextBlock.FontSizeProperty] = new DynamicResourceExtension("Brivirel.Font.Caption"),
                [!Visual.IsVisibleProperty] = new Binding("Structure") { Converter = ObjectConverters.IsNotNull }
            }, "fNote"));

            controlsPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Reflection",
                [!Visual.IsVisibleProperty] = new Binding("Choices.Count") { Converter = MoreThanOne },
                Content = Named(new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [ToolTip.TipProperty] = "The reflections near the point you picked",
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Choices"),
                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedChoice"),
                    ItemTemplate = new FuncDataTemplate<ReflectionChoice>((choice, scope) => CreateChoiceItem())
                }, "choices")
            });

            var pageControls = Named(new ContentControl
            {
                [!ContentControl.ContentProperty] = new Binding("CurrentPage"),
                [!Visual.IsVisibleProperty] = new Binding("Structure.HasAtoms") { FallbackValue = false }
            }, "pageControls");
            pageControls.DataTemplates.Add(new FuncDataTemplate<ReflectionPlanesPage>((page, scope) => CreatePlanesPageControls()));
            pageControls.DataTemplates.Add(new FuncDataTemplate<ReflectionStructureFactorPage>((page, scope) => CreateStructureFactorPageControls()));
            pageControls.DataTemplates.Add(new FuncDataTemplate<ReflectionReciprocalSpacePage>((page, scope) => CreateReciprocalSpacePageControls()));
            pageControls.DataTemplates.Add(new FuncDataTemplate<ReflectionBraggLawPage>((page, scope) => CreateBraggLawPageControls()));
            controlsPanel.Children.Add(pageControls);

            var planesPanel = new StackPanel
            {
                Spacing = 8,
                [!Visual.IsVisibleProperty] = new Binding("Structure.HasAtoms") { FallbackValue = false }
            };

            planesPanel.Children.Add(new TextBlock
            {
                Text = "Unit cells shown",
                Classes = { "header" },
                [ToolTip.TipProperty] = "How many unit cells the planes cut along a, b and c"
            });

            planesPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Along a",
                Content = Named(new NumericUpDown
                {
                    Minimum = 1,
                    Maximum = 4,
                    Increment = 1,
                    FormatString = "0",
                    [!NumericUpDown.ValueProperty] = new Binding("BlockA"),
                    [ToolTip.TipProperty] = "Unit cells along a. Default: 2"
                }, "blockA")
            });

            planesPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Along b",
                Content = Named(new NumericUpDown
                {
                    Minimum = 1,
                    Maximum = 4,
                    Increment = 1,
                    FormatString = "0",
                    [!NumericUpDown.ValueProperty] = new Binding("BlockB"),
                    [ToolTip.TipProperty] = "Unit cells along b. Default: 2"
                }, "blockB")
            });

            planesPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Along c",
                Content = Named(new NumericUpDown
                {
                    Minimum = 1,
                    Maximum = 4,
                    Increment = 1,
                    FormatString = "0",
                    [!NumericUpDown.ValueProperty] = new Binding("BlockC"),
                    [ToolTip.TipProperty] = "Unit cells along c. Default: 2"
                }, "blockC")
            });

            planesPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                [!TextBlock.TextProperty] = new Binding("BlockNote"),
                [!TextBlock.FontSizeProperty] = new DynamicResourceExtension("Brivirel.Font.Caption"),
                [!Visual.IsVisibleProperty] = new Binding("BlockNote") { Converter = StringConverters.IsNotNullOrEmpty }
            }, "blockNote"));

            planesPanel.Children.Add(new TextBlock
            {
                Text = "Planes of the family",
                Classes = { "header" }
            });

            planesPanel.Children.Add(Named(new RadioButton
            {
                Content = "One plane set",
                GroupName = "planeSets",
                [!ToggleButton.IsCheckedProperty] = new Binding("!ShowAllPlaneSets") { Mode = BindingMode.OneWay },
                [ToolTip.TipProperty] = "Show the planes of the member picked below"
            }, "onePlaneSet"));

            planesPanel.Children.Add(Named(new RadioButton
            {
                Content = "All plane sets",
                GroupName = "planeSets",
                [!ToggleButton.IsCheckedProperty] = new Binding("ShowAllPlaneSets"),
                [ToolTip.TipProperty] = "Show the planes of every checked member of the family, one color each"
            }, "allPlaneSets"));

            planesPanel.Children.Add(Named(new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("PlaneMembers"),
                ItemsPanel = new FuncTemplate<Panel?>(CreateMembersPanel),
                ItemTemplate = new FuncDataTemplate<PlaneMemberOption>((member, scope) => CreateMemberItem())
            }, "members"));

            planesPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Member",
                Content = Named(new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    [!ItemsControl.ItemsSourceProperty] = new Binding("PlaneMembers"),
                    [!SelectingItemsControl.SelectedIndexProperty] = new Binding("ActiveMemberIndex"),
                    [ToolTip.TipProperty] = "The member whose planes the plane control steps through and whose distances color the atoms",
                    ItemTemplate = new FuncDataTemplate<PlaneMemberOption>((member, scope) => CreateActiveMemberItem())
                }, "activeMember")
            });

            planesPanel.Children.Add(new HeaderedContentControl
            {
                Classes = { "field" },
                Header = "Plane",
                Content = Named(new NumericUpDown
                {
                    [!NumericUpDown.MinimumProperty] = new Binding("PlaneIndexMinimum"),
                    [!NumericUpDown.MaximumProperty] = new Binding("PlaneIndexMaximum"),
                    Increment = 1,
                    FormatString = "0",
                    [!NumericUpDown.ValueProperty] = new Binding("PlaneIndex"),
                    [ToolTip.TipProperty] = "The plane whose atoms the Plane atoms view shows, counted from the origin in steps of d. Default: the plane with the most atoms in the unit cells"
                }, "planeIndex")
            });

            planesPanel.Children.Add(Named(new Button
            {
                Content = "Look along the plane normal",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                [!Button.CommandProperty] = new Binding("LookAlongNormalCommand"),
                [ToolTip.TipProperty] = "Turn the Planes view to look along the normal of the member picked above",
                Classes = { "secondary" }
            }, "lookAlongNormal"));

            planesPanel.Children.Add(new TextBlock
            {
                Text = "Distance to the nearest plane",
                Classes = { "header" }
            });

            planesPanel.Children.Add(Named(new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("BandLegend"),
                ItemsPanel = new FuncTemplate<Panel?>(CreateBandLegendPanel),
                ItemTemplate = new FuncDataTemplate<ColorLegendEntry>((entry, scope) => CreateBandLegendItem())
            }, "bandLegend"));

            controlsPanel.Children.Add(planesPanel);

            controlsPanel.Children.Add(Named(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                [!TextBlock.FontSizeProperty] = new DynamicResourceExtension("Brivirel.Font.Caption"),
                Text = "References: Cullity and Stock, Elements of X-Ray Diffraction, 3rd ed., chapters 3 and 4 (Bragg's law, the structure factor); Giacovazzo et al., Fundamentals of Crystallography (lattice planes)."
            }, "references"));

            explorerLayout.Children.Add(Named(new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = controlsPanel
            }, "controlsScroll"));

            // View area with the tabs of the reflection pages
            var viewsSlot = Named(new Panel
            {
                [Grid.ColumnProperty] = 2
            }, "viewsSlot");

            viewsSlot.Children.Add(Named(new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                [!Visual.IsVisibleProperty] = new Binding("ViewsWindow.IsDetached"),
                Children =
                {
                    new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Opacity = 0.75,
                        Text = "Shown in a separate window"
                    },
                    Named(new Button
                    {
                        Classes = { "secondary" },
                        [!Button.CommandProperty] = new Binding("ViewsWindow.BringBackCommand"),
                        Content = "Bring back to the page",
                        [AutomationProperties.NameProperty] = "Bring back to the page"
                    }, "viewsBringBackOnPage")
                }
            }, "viewsDetachedNotice"));

            var viewsArea = Named(new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(1, GridUnitType.Star))
                },
                [!Visual.IsVisibleProperty] = new Binding("Structure.HasAtoms") { FallbackValue = false }
            }, "viewsArea");

            var viewButtons = new StackPanel
            {
                [DockPanel.DockProperty] = Dock.Right,
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center
            };

            viewButtons.Children.Add(Named(new Button
            {
                Classes = { "secondary" },
                Content = "Focus",
                [!Button.CommandProperty] = new Binding("FocusViewsCommand"),
                [AutomationProperties.NameProperty] = "Focus",
                [ToolTip.TipProperty] = "Show only these views, large. Esc or Back to the page shows the controls again.",
                [!Visual.IsVisibleProperty] = new MultiBinding
                {
                    Converter = BoolConverters.And,
                    Bindings =
                    {
                        new Binding("!IsViewsFocused"),
                        new Binding("!ViewsWindow.IsDetached")
                    }
                }
            }, "focusViews"));

            viewButtons.Children.Add(Named(new Button
            {
                Classes = { "secondary" },
                Content = "Back to the page",
                [!Button.CommandProperty] = new Binding("ExitFocusCommand"),
                [!Visual.IsVisibleProperty] = new Binding("IsViewsFocused"),
                [AutomationProperties.NameProperty] = "Back to the page",
                [ToolTip.TipProperty] = "Show the controls again (Esc)."
            }, "exitViewsFocus"));

            viewButtons.Children.Add(Named(new Button
            {
                Classes = { "secondary" },
                Content = "Open in a window",
                [!Button.CommandProperty] = new Binding("ViewsWindow.DetachCommand"),
                [!Visual.IsVisibleProperty] = new Binding("!ViewsWindow.IsDetached"),
                [AutomationProperties.NameProperty] = "Open in a window",
                [ToolTip.TipProperty] = "Move the views to a separate window, for a second monitor. The controls here keep acting on them."
            }, "detachViews"));

            viewButtons.Children.Add(Named(new Button
            {
                Classes = { "secondary" },
                Content = "Bring back to the page",
                [!Button.CommandProperty] = new Binding("ViewsWindow.BringBackCommand"),
                [!Visual.IsVisibleProperty] = new Binding("ViewsWindow.IsDetached"),
                [AutomationProperties.NameProperty] = "Bring back to the page"
            }, "bringBackViews"));

            var viewsHeader = new DockPanel();
            viewsHeader.Children.Add(viewButtons);
            viewsHeader.Children.Add(Named(new TabStrip
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Pages"),
                [!SelectingItemsControl.SelectedIndexProperty] = new Binding("SelectedPageIndex"),
                [AutomationProperties.NameProperty] = "View of the reflection",
                ItemTemplate = new FuncDataTemplate<ReflectionExplorerPage>((page, scope) => CreateViewTabItem())
            }, "viewSelector"));
            viewsArea.Children.Add(viewsHeader);

            var pageHost = new TransitioningContentControl
            {
                [Grid.RowProperty] = 1,
                Margin = new Thickness(0, 4, 0, 0),
                [!ContentControl.ContentProperty] = new Binding("CurrentPage"),
                PageTransition = new MotionPageTransition()
            };
            pageHost.DataTemplates.Add(new FuncDataTemplate<ReflectionPlanesPage>((page, scope) => CreatePlanesPageView()));
            pageHost.DataTemplates.Add(new FuncDataTemplate<ReflectionStructureFactorPage>((page, scope) => CreateStructureFactorPageView()));
            pageHost.DataTemplates.Add(new FuncDataTemplate<ReflectionReciprocalSpacePage>((page, scope) => CreateReciprocalSpacePageView()));
            pageHost.DataTemplates.Add(new FuncDataTemplate<ReflectionBraggLawPage>((page, scope) => CreateBraggLawPageView()));
            viewsArea.Children.Add(pageHost);

            viewsSlot.Children.Add(Named(new Decorator
            {
                Child = viewsArea
            }, "viewsHost"));

            explorerLayout.Children.Add(viewsSlot);

            explorerLayout.Children.Add(Named(new TextBlock
            {
                [Grid.ColumnProperty] = 2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.7,
                Text = "Click a reflection mark in the fit chart, or select a reflection in the Reflections tab and choose Show planes.",
                [!Visual.IsVisibleProperty] = new Binding("SelectedChoice") { Converter = ObjectConverters.IsNull }
            }, "emptyState"));

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        #endregion Avalonia

        #region Constructor and destructor

        public ReflectionExplorerView()
        {
            InitializeComponent();

            Resources.Add("RgbaBrushConverter", new RgbaBrushConverter());
        }

        #endregion Constructor and destructor
    }
}
