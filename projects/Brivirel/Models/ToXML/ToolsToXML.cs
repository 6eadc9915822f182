/*
 * Persists a selected tab index through ToXMLBase's XML settings file.
 */
namespace Brivirel.Models.ToXML;

public partial class ToolsToXML() : ToXMLBase
{
	[ReactiveUI.SourceGenerators.Reactive]
	int selectedTabIndex;
}
