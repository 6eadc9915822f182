/*
 * Gives a TextBox inline-edit behaviour once its Edit attached property is assigned: the change
 * handler wires three handlers onto the box, and the IsWired flag makes that happen at most once
 * per box. Enter commits and Escape cancels through a tunnelling key handler. Losing focus commits
 * and falls back to Cancel when Commit returns false. Key and focus handling act only while the
 * attached edit reports IsEditing. Becoming visible posts a focus-and-select-all to the
 * dispatcher.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Brivirel.ViewModels.Works;

namespace Brivirel.CustomControls;

/// 表格单元格内联编辑。TextBox 上挂 Edit 附加属性即获得编辑语义:显现即编辑、
/// Enter 提交、Esc 取消、失焦提交;TextBox 固有 Padding/Border 让行内有体积。
public static class InlineEditBox
{
    #region 附加属性

    public static readonly AttachedProperty<InlineEdit?> EditProperty =
        AvaloniaProperty.RegisterAttached<TextBox, InlineEdit?>("Edit", typeof(InlineEditBox));

    public static InlineEdit? GetEdit(TextBox box) => box.GetValue(EditProperty);
    public static void SetEdit(TextBox box, InlineEdit? value) => box.SetValue(EditProperty, value);

    #endregion

    #region 内部实现

    /// <summary>
    /// Per-box flag, set on first wiring and never cleared, so later Edit changes, including back
    /// to null, leave the handlers in place.
    /// </summary>
    private static readonly AttachedProperty<bool> IsWiredProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("IsWired", typeof(InlineEditBox), defaultValue: false);

    /// hook 只派发给 TextBox;Edit 赋值才挂接,保持 AXAML 声明顺序无关,
    /// IsWired 保证重复赋值不重复订阅。
    static InlineEditBox()
    {
        EditProperty.Changed.AddClassHandler<TextBox>((box, _) => Wire(box));
    }

    private static void Wire(TextBox box)
    {
        if (box.GetValue(IsWiredProperty))
            return;
        box.SetValue(IsWiredProperty, true);

        box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        box.LostFocus += OnLostFocus;
        // The visibility handler does not consult Edit, so any wired box takes focus and selects
        // its text each time it becomes visible.
        box.PropertyChanged += OnPropertyChanged;
    }

    /// Tunnel 处理器,须先于 TextBox 吞掉 Enter 换行。
    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox { } box ||
            GetEdit(box) is not { IsEditing: true } edit)
            return;

        if (e.Key == Key.Enter)
        {
            edit.Commit();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            edit.Cancel();
            e.Handled = true;
        }
    }

    private static void OnLostFocus(object? sender, RoutedEventArgs e)
    {
        // Short-circuit order matters: Cancel runs only when a commit was attempted and returned
        // false, so leaving the box always ends in either a commit or a cancel.
        if (sender is TextBox { } box &&
            GetEdit(box) is { IsEditing: true } edit &&
            !edit.Commit())
            edit.Cancel();
    }

    /// 变为可见即进入编辑:Post 一拍等布局好,再聚焦并全选文本。
    private static void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != Visual.IsVisibleProperty ||
            sender is not TextBox { IsVisible: true } box)
            return;

        Dispatcher.UIThread.Post(() =>
        {
            box.Focus(NavigationMethod.Unspecified);
            box.SelectAll();
        });
    }

    #endregion
}
