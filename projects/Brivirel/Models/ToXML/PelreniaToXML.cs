/*
 * Persisted settings holding four double lengths, each exposed as a change-notifying generated
 * property and saved as XML by ToXMLBase.
 */
namespace Brivirel.Models.ToXML;

public partial class PelreniaToXML() : ToXMLBase
{
	[ReactiveUI.SourceGenerators.Reactive]
	double logPinLength = -1;
	[ReactiveUI.SourceGenerators.Reactive]
	double logUnpinLength = -1;
	[ReactiveUI.SourceGenerators.Reactive]
	double chartsLength = -0.5;
	[ReactiveUI.SourceGenerators.Reactive]
	double logoLength = -1;
}
