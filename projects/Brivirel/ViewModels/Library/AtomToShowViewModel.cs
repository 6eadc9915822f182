/*
 * Wraps one AtomToShow for editing and republishes the atom's IsChanged and CanSave flags as its
 * own properties; Dispose ends those subscriptions. Atoms is a static list built once from
 * XrayScattering.Infos symbols.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BaseLibrary.Text;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Objects.Atoms;

namespace Brivirel.ViewModels.Library;

public partial class AtomToShowViewModel : ViewModelBase, IDisposable
{
	public string[] Atoms => _atomsSource;
	private static string[] _atomsSource;
	[Reactive]
	public partial AtomToShow Atom { get; set; }
	[Reactive]
	public partial bool IsChanged { get; set; }
	[Reactive]
	public partial bool CanSave { get; set; }
	static AtomToShowViewModel()
	{
		_atomsSource =
		[.. XrayScattering.Infos
		.Select(x => x.atom.ToLower().FirstLetterToUpper())];
	}
	readonly CompositeDisposable _disposables = new();
	public AtomToShowViewModel(AtomToShow atom)
	{
		Atom = atom;
		// Skip(1) drops the value WhenAnyValue emits on subscription, so both flags stay false
		// until the atom reports a change.
		_disposables.Add(
			this.WhenAnyValue(x => x.Atom.IsChanged)
			.Skip(1)
			.Subscribe(x => IsChanged = x));
		_disposables.Add(
			this.WhenAnyValue(x => x.Atom.CanSave)
			.Skip(1)
			.Subscribe(x => CanSave = x));
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}
