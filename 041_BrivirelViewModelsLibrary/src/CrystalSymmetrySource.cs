using DynamicData;
using Pelrenia.Crystallography;
using Pelrenia.Crystallography.Symbols;
using System;

namespace Brivirel.ViewModels.Library;
/// <summary>
/// Exposes lattices as a list and space groups as a cache keyed by an integer, each through its own
/// change-set stream.
/// </summary>
public class CrystalSymmetrySource : ICrystalSymmetrySource
{
	private readonly SourceList<Lattice> _lattices;
	private readonly SourceCache<SpaceGroupInfo, Int32> _spaceGroups;

	public IObservable<IChangeSet<Lattice>> ConnectLattices() =>
		_lattices.Connect();

	public IObservable<IChangeSet<SpaceGroupInfo, Int32>> ConnectSpaceGroups() =>
		_spaceGroups.Connect();
}
