/*
 * Attaches a string key to any Avalonia control and provides static accessors for reading and
 * writing it.
 */
using Avalonia;
using Avalonia.Controls;

namespace Brivirel.Views.Library;

public static class SearcherField
{
	/// <summary>
	/// Any Control can host this value; SearcherField is registered as the owner type.
	/// </summary>
	public static readonly AttachedProperty<string> KeyProperty =
		AvaloniaProperty.RegisterAttached<Control, string>("Key", typeof(SearcherField));

	public static string GetKey(Control control) => control.GetValue(KeyProperty);
	public static void SetKey(Control control, string value) => control.SetValue(KeyProperty, value);
}
