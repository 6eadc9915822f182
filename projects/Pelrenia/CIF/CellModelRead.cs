using Pelrenia.Objects.Crystallography;

namespace Pelrenia.CIF;

/// <summary>Pairs the controller result with the same built cell: <see cref="CellInscriptionResult.Cell"/> can be null when diagnostics fail the build.</summary>
internal sealed record CellModelRead(CellInscriptionResult Result, Cell? Cell);
