using Pelrenia.Math.Matrix;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Where a PositionContribution's lattice components live, in the phase's own ser::Frame coordinates: the matrix G
/// carrying them to the crystal's Cartesian components and the phase's centring. Plain data, so it can be passed
/// to the rendering code and compared without the phase behind it.
/// </summary>
internal sealed record CrystalFrame(iMatrix G,byte Lattice,bool HasCell);
