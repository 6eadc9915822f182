using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Brivirel.ViewModels.Base.Forms;

namespace Brivirel.CustomControls;

/// <summary>
/// The screen half of <see cref="FormFieldState"/>.  The state owns what the form is saying,
/// this holds what the control is displaying.
/// </summary>
public static class FormField
{
    /// <summary>
    /// Set on the box while its state holds an error.
    /// </summary>
    public const string ErrorClass = "error";

    /// <summary>
    /// Marks the row whose default and error texts this behaviour writes.
    /// </summary>
    public const string FieldClass = "field";

    /// <summary>
    /// Header of the context menu item that resets the box to its default.
    /// </summary>
    public const string ResetToDefaultHeader = "Reset to default";

    /// <summary>
    /// How far each side of centre the box is displaced during a shake.
    /// </summary>
    public const double ShakeOffset = 4;

    /// <summary>The form state the box belongs to.</summary>
    public static readonly AttachedProperty<FormFieldState?> StateProperty =
        AvaloniaProperty.RegisterAttached<NumericUpDown, FormFieldState?>("State", typeof(FormField));

    /// <summary>
    /// What <see cref="FormFieldState.DefaultText"/> is written to, on the row that carries the box.
    /// </summary>
    public static readonly AttachedProperty<string?> DefaultTextProperty =
        AvaloniaProperty.RegisterAttached<Control, string?>("DefaultText", typeof(FormField));

    /// <summary>
    /// The refusal note written beside <see cref="DefaultTextProperty"/> on the same row.
    /// </summary>
    public static readonly AttachedProperty<string?> ErrorTextProperty =
        AvaloniaProperty.RegisterAttached<Control, string?>("ErrorText", typeof(FormField));

    /// <summary>
    /// The <see cref="Link"/> held for each box.
    /// </summary>
    private static readonly ConditionalWeakTable<NumericUpDown, Link> links = new();

    /// <summary>
    /// The link a refusal may shake, and the time until which it may still do so.
    /// </summary>
    private static WeakReference<Link>? armed;
    /// <summary>
    /// Tick count in milliseconds past which an armed link may no longer shake; set by Arm to now
    /// plus ArmWindowMs.
    /// </summary>
    private static long armedUntil;
    /// <summary>
    /// A refusal committed more than two seconds after arming does not shake, so a stale arm from
    /// an earlier edit cannot fire later.
    /// </summary>
    private const int ArmWindowMs = 2000;

    static FormField()
    {
        // Every change of State on any box runs through here, including setting it to null, which
        // tears the previous link down.
        StateProperty.Changed.AddClassHandler<NumericUpDown>((box, e) =>
            OnStateChanged(box, e.NewValue as FormFieldState));
    }

    public static FormFieldState? GetState(NumericUpDown box) => box.GetValue(StateProperty);
    public static void SetState(NumericUpDown box, FormFieldState? value) => box.SetValue(StateProperty, value);

    public static string? GetDefaultText(Control control) => control.GetValue(DefaultTextProperty);
    public static void SetDefaultText(Control control, string? value) => control.SetValue(DefaultTextProperty, value);

    public static string? GetErrorText(Control control) => control.GetValue(ErrorTextProperty);
    public static void SetErrorText(Control control, string? value) => control.SetValue(ErrorTextProperty, value);

    /// <summary>
    /// The number of shakes this box has begun.
    /// </summary>
    public static int ShakeCount(NumericUpDown box) =>
        links.TryGetValue(box, out var link) ? link.Shakes : 0;

    /// <summary>
    /// Commits whatever was typed in the box to the state, as if Enter had been pressed.
    /// </summary>
    public static void Commit(NumericUpDown box)
    {
        // A box that never had a state has no link, so Commit does nothing for it.
        if (links.TryGetValue(box, out var link))
        {
            Evaluate(box, link, enter: true);
        }
    }

    /// <summary>
    /// Sets the box to the state's default value and accepts it.
    /// </summary>
    public static void ResetToDefault(NumericUpDown box)
    {
        var state = GetState(box);
        if (state is null)
        {
            return;
        }
        // The cast narrows the state's default into the box's decimal; setting Value also raises
        // ValueChanged, which accepts on its own, so the Accept below repeats it.
        box.Value = (decimal)state.DefaultValue;
        state.Accept();
    }

    private static void OnStateChanged(NumericUpDown box, FormFieldState? state)
    {
        // A box takes only one state at a time: the old link is detached first so its handlers,
        // tooltip, error class and row texts do not outlive the swap.
        if (links.TryGetValue(box, out var previous))
        {
            previous.Detach(box);
            links.Remove(box);
        }

        if (state is null)
        {
            return;
        }

        // The order keeps the minimum from ever exceeding the maximum while both are set.
        if (state.Minimum > box.Maximum)
        {
            // Raising the maximum first avoids a moment where the new minimum sits above the old
            // maximum, for example moving from 0..10 to 20..30.
            box.Maximum = state.Maximum;
            box.Minimum = state.Minimum;
        }
        else
        {
            box.Minimum = state.Minimum;
            box.Maximum = state.Maximum;
        }

        var link = new Link(state);
        links.Add(box, link);

        // Handlers are static methods, so Detach can remove exactly these and the box holds no
        // reference to the link itself.
        box.AttachedToVisualTree += OnAttached;
        box.DetachedFromVisualTree += OnDetached;
        box.TemplateApplied += OnTemplateApplied;
        box.ValueChanged += OnValueChanged;
        // Tunnel routing sees Enter before the inner TextBox or the box handles and possibly
        // consumes it.
        box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);

        // The inner TextBox, searched only among the descendants of this box by its template name.
        var text = box.GetVisualDescendants().OfType<TextBox>()
            .FirstOrDefault(t => t.Name == "PART_TextBox");
        // The template may not be applied yet; OnTemplateApplied hooks the text box later in that
        // case.
        if (text is not null)
        {
            link.HookTextBox(box, text);
        }

        // Attach only when already in a visual tree; otherwise OnAttached does it once the box is
        // placed.
        if (TopLevel.GetTopLevel(box) is not null)
        {
            link.Attach(box);
        }
    }

    private static void OnAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is NumericUpDown box && links.TryGetValue(box, out var link))
        {
            link.Attach(box);
        }
    }

    private static void OnDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is NumericUpDown box && links.TryGetValue(box, out var link))
        {
            // Leaving the tree only drops the state subscription; the box handlers stay so a later
            // reattach resumes through OnAttached.
            link.Unsubscribe();
        }
    }

    private static void OnTemplateApplied(object? sender, TemplateAppliedEventArgs e)
    {
        if (sender is NumericUpDown box && links.TryGetValue(box, out var link))
        {
            // A reapplied template brings a new inner TextBox, so the hook moves to it.
            var text = e.NameScope.Find<TextBox>("PART_TextBox");
            if (text is not null)
            {
                link.HookTextBox(box, text);
            }
        }
    }

    /// <summary>
    /// A value the box itself wrote.  It is accepted, and when the text has focus the next
    /// refusal is allowed to shake.
    /// </summary>
    private static void OnValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (sender is NumericUpDown box && links.TryGetValue(box, out var link))
        {
            // The typed text is now reflected in Value, so it must not be evaluated again on blur.
            link.Pending = null;
            link.State.Accept();
            var text = link.Text;
            // Arming only while focused ties the shake to the user editing this box, not to values
            // set from code.
            if (text is not null && text.IsFocused)
            {
                Arm(link);
            }
        }
    }

    private static void Arm(Link link)
    {
        armed = new WeakReference<Link>(link);
        armedUntil = Environment.TickCount64 + ArmWindowMs;
    }

    private static bool TakeArm(Link link)
    {
        // Only the link most recently armed may take it, and taking it always disarms, even when
        // the window has passed.
        if (armed is null || !armed.TryGetTarget(out var the) || the != link)
        {
            return false;
        }
        armed = null;
        return Environment.TickCount64 <= armedUntil;
    }

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && sender is NumericUpDown box && links.TryGetValue(box, out var link))
        {
            Evaluate(box, link, enter: true);
        }
    }

    private static void Evaluate(NumericUpDown box, Link link, bool enter)
    {
        // Read once, here, and never again.
        var hadPending = link.Pending is not null;
        var written = link.Pending;
        link.Pending = null;
        if (written is null)
        {
            written = link.Text?.Text;
        }
        // Empty or blank text neither accepts nor refuses; the state keeps whatever it held.
        if (string.IsNullOrWhiteSpace(written))
        {
            return;
        }

        // An empty box counts as 0 for the previous value handed to Refuse.
        var previous = (double)(box.Value ?? 0);
        // Parsing uses the box's own number format when set, so a value it displayed parses back
        // the same way.
        var culture = box.NumberFormat ?? CultureInfo.CurrentCulture.NumberFormat;

        var parses = decimal.TryParse(written.Trim(), box.ParsingNumberStyle, culture,
            out var typed);

        // A blur without typing over text that still shows the box's value leaves the state alone.
        if (!enter && !hadPending && box.Value is { } current &&
            string.Equals(written.Trim(), current.ToString(box.FormatString, culture),
                StringComparison.Ordinal))
        {
            return;
        }

        if (!parses)
        {
            // Arming before Refuse lets the Error change raised inside Refuse find the arm and
            // shake.
            Arm(link);
            link.State.Refuse(written, null, previous);
            return;
        }
        if (!link.State.Fits(typed))
        {
            Arm(link);
            link.State.Refuse(written, typed, previous);
            return;
        }
        // A value equal to the current one after a blur does not clear a standing refusal; Enter
        // always accepts.
        if (enter || typed != box.Value || !link.State.IsRefused)
        {
            box.Value = typed;
            link.State.Accept();
        }
    }

    private static bool MotionEnabled(Visual visual)
    {
        // Missing or non-bool resource means motion is on; only an explicit false turns it off.
        return !visual.TryFindResource("Brivirel.Motion.Enabled", out var value) ||
               value is not bool enabled || enabled;
    }

    /// <summary>
    /// Runs the shake, or does nothing.
    /// </summary>
    private static bool TryShake(NumericUpDown box)
    {
        // With motion switched off, the animation does not run and the ring is
        // the whole signal.
        if (!MotionEnabled(box) || !box.TryFindResource("Brivirel.Motion.Shake", out var value) ||
            value is not TimeSpan span || span <= TimeSpan.Zero)
        {
            // A missing, non-TimeSpan, zero or negative shake duration also skips the animation.
            return false;
        }

        // An existing TranslateTransform is reused; any other transform is replaced so the X
        // setters have a target.
        if (box.RenderTransform is not TranslateTransform)
        {
            box.RenderTransform = new TranslateTransform();
        }

        // Out to one side, over to the other, and back to centre.
        _ = new Animation
        {
            Duration = span,
            Children =
            {
                new KeyFrame { Cue = new Cue(0.00), Setters = {
                    new Setter(TranslateTransform.XProperty, 0d) } },
                new KeyFrame { Cue = new Cue(0.25), Setters = {
                    new Setter(TranslateTransform.XProperty, ShakeOffset) } },
                new KeyFrame { Cue = new Cue(0.75), Setters = {
                    new Setter(TranslateTransform.XProperty, -ShakeOffset) } },
                new KeyFrame { Cue = new Cue(1.00), Setters = {
                    new Setter(TranslateTransform.XProperty, 0d) } },
            },
        }.RunAsync(box);
        // The animation is started and not awaited; true only says it began.
        return true;
    }

    /// <summary>
    /// One box's subscription and the row it maps onto.
    /// </summary>
    private sealed class Link
    {
        /// <summary>
        /// The one handler the subscription holds, so that
        /// <see cref="Unsubscribe"/> removes what <see cref="Attach"/> added.
        /// </summary>
        private PropertyChangedEventHandler? handler;
        private HeaderedContentControl? field;
        /// <summary>
        /// True when the box had no tooltip of its own at attach, so Apply may write and Detach may
        /// clear it.
        /// </summary>
        private bool ownsTip;
        /// <summary>
        /// The box this link last attached to or hooked; evaluation and restyling act on it.
        /// </summary>
        private NumericUpDown? owner;

        public Link(FormFieldState state)
        {
            State = state;
        }

        public FormFieldState State { get; }
        public TextBox? Text { get; private set; }

        /// <summary>
        /// What the box showed after the last keystroke made while it had focus.
        /// </summary>
        public string? Pending { get; set; }
        /// <summary>
        /// Counts only shakes that TryShake actually started.
        /// </summary>
        public int Shakes { get; private set; }

        public void Attach(NumericUpDown box)
        {
            owner = box;

            // The nearest logical ancestor row marked with the field class.
            field = box.GetLogicalAncestors().OfType<HeaderedContentControl>()
                .FirstOrDefault(h => h.Classes.Contains(FormField.FieldClass));

            // The tooltip is only ours when nothing else set one.
            if (ToolTip.GetTip(box) is null)
            {
                ownsTip = true;
            }

            Apply(box, shake: false);

            // Reattaching keeps one subscription, so a box moved between parents is not notified
            // twice per change.
            if (handler is null)
            {
                handler = (_, e) => OnStateProperty(e.PropertyName);
                State.PropertyChanged += handler;
            }
        }

        public void Unsubscribe()
        {
            if (handler is not null)
            {
                State.PropertyChanged -= handler;
            }
            handler = null;
        }

        public void Detach(NumericUpDown box)
        {
            Unsubscribe();
            box.AttachedToVisualTree -= OnAttached;
            box.DetachedFromVisualTree -= OnDetached;
            box.TemplateApplied -= OnTemplateApplied;
            box.ValueChanged -= OnValueChanged;
            box.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);

            if (Text is not null)
            {
                Text.TextChanged -= OnTextChanged;
                Text.LostFocus -= OnTextLostFocus;
                // The flyout was built for this box, so it is cleared rather than left on a text
                // box the link no longer controls.
                Text.ClearValue(Control.ContextFlyoutProperty);
            }
            if (ownsTip)
            {
                box.ClearValue(ToolTip.TipProperty);
            }
            box.Classes.Set(FormField.ErrorClass, false);
            if (field is not null)
            {
                field.ClearValue(FormField.DefaultTextProperty);
                field.ClearValue(FormField.ErrorTextProperty);
            }
        }

        public void HookTextBox(NumericUpDown box, TextBox text)
        {
            // The same text box hooked twice would double its handlers and rebuild the flyout.
            if (ReferenceEquals(Text, text))
            {
                return;
            }
            if (Text is not null)
            {
                Text.TextChanged -= OnTextChanged;
                Text.LostFocus -= OnTextLostFocus;
            }

            Text = text;
            owner = box;
            text.TextChanged += OnTextChanged;
            text.LostFocus += OnTextLostFocus;
            text.ContextFlyout = BuildFlyout(box, text);
        }

        private void OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            // Text set from code while unfocused, such as the box formatting its value, is not
            // treated as typing.
            if (Text is { IsFocused: true })
            {
                Pending = Text.Text;
            }
        }

        private void OnTextLostFocus(object? sender, FocusChangedEventArgs e)
        {
            if (owner is not null)
            {
                FormField.Evaluate(owner, this, enter: false);
            }
        }

        private void OnStateProperty(string? name)
        {
            if (owner is null)
            {
                return;
            }
            var box = owner;
            // A null property name means every property may have changed, so it counts as an error
            // change too.
            var changed = name is null or nameof(FormFieldState.Error);
            // Only a newly committed refusal shakes, not every keystroke.
            Apply(box, shake: changed && State.Error is not null && FormField.TakeArm(this));
        }

        private void Apply(NumericUpDown box, bool shake)
        {
            var refused = State.Error is not null;
            // Both reads describe what was on screen before this call rewrites it.
            var was = box.Classes.Contains(FormField.ErrorClass);

            // Read before the texts below are rewritten.
            var wroteText = field is not null &&
                string.Equals(Brivirel.CustomControls.FormField.GetErrorText(field), State.Error, StringComparison.Ordinal);

            box.Classes.Set(FormField.ErrorClass, refused);

            if (ownsTip)
            {
                ToolTip.SetTip(box, State.Tooltip);
            }

            if (field is not null)
            {
                Brivirel.CustomControls.FormField.SetDefaultText(field, State.DefaultText);
                Brivirel.CustomControls.FormField.SetErrorText(field, State.Error);
            }

            // The same refusal shown again does not shake again.
            if (shake && refused && (!was || !wroteText) && FormField.TryShake(box))
            {
                Shakes++;
            }
        }

        private MenuFlyout BuildFlyout(NumericUpDown box, TextBox text)
        {
            var cut = new MenuItem { Header = "Cut" };
            cut.Click += (_, _) => text.Cut();
            var copy = new MenuItem { Header = "Copy" };
            copy.Click += (_, _) => text.Copy();
            var paste = new MenuItem { Header = "Paste" };
            paste.Click += (_, _) => text.Paste();
            var reset = new MenuItem { Header = ResetToDefaultHeader };
            reset.Click += (_, _) => FormField.ResetToDefault(box);

            var flyout = new MenuFlyout
            {
                Items =
                {
                    cut, copy, paste, new Separator(), reset,
                },
            };
            // Edit items follow the text box state at each opening; reset stays enabled always.
            flyout.Opening += (_, _) =>
            {
                cut.IsEnabled = text.CanCut;
                copy.IsEnabled = text.CanCopy;
                paste.IsEnabled = text.CanPaste;
            };
            return flyout;
        }
    }
}
