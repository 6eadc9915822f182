using DynamicData;
using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;

namespace Brivirel.ViewModels.Library;
/// <summary>
/// The lattices and space groups the crystal properties page offers, as change-set streams.
/// </summary>
public interface ICrystalSymmetrySource
{
	IObservable<IChangeSet<Lattice>> ConnectLattices();
	IObservable<IChangeSet<SpaceGroupInfo, Int32>> ConnectSpaceGroups();
}
