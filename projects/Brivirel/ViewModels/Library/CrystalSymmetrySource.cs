/*
 * Holds the lattice systems and space groups as DynamicData sources filled once at construction;
 * each Connect call replays the current contents to the new subscriber, then passes on later
 * changes.
 */
using DynamicData;
using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;
using System;

namespace Brivirel.ViewModels.Library;
public class CrystalSymmetrySource : ICrystalSymmetrySource
{
	private readonly SourceList<Lattice> _lattices;
	private readonly SourceCache<SpaceGroupInfo, Int32> _spaceGroups;

	/// <summary>Every lattice system and every space-group setting of the catalogue, keyed by its index.</summary>
	public CrystalSymmetrySource()
	{
		_lattices = new SourceList<Lattice>();
		// Distinct drops enum members that share an underlying value, so each lattice appears
		// once.
		_lattices.AddRange(Enum.GetValues<Lattice>().Distinct());
		_spaceGroups = new SourceCache<SpaceGroupInfo, Int32>(sg => sg.Index);
		_spaceGroups.AddOrUpdate(SpaceGroups);
	}

	public IObservable<IChangeSet<Lattice>> ConnectLattices() =>
		_lattices.Connect();

	public IObservable<IChangeSet<SpaceGroupInfo, Int32>> ConnectSpaceGroups() =>
		_spaceGroups.Connect();
}
