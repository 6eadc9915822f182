namespace Pelrenia.CIF;

using System.Collections.Generic;

/// <summary>
/// The output of reading a crystallographic information file.
/// </summary>
/// <remarks>
/// This is the handoff from the I/O block to the computational core:
/// a <see cref="StructureModel"/> ready for symmetry expansion and structure
/// factors, together with any diagnostics that arose in reading it.
/// <para>
/// Diagnostics are returned as values — nothing is written to a console from
/// inside a library. The application decides what to do with them.
/// </para>
/// </remarks>
public sealed record StructureRead ( StructureModel Model, IReadOnlyList<CellDiagnostic> Diagnostics );
