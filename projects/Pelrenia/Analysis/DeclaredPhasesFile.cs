/*
 * Positional record pairing a schema version with a read-only list of declared phases.
 */
using System.Collections.Generic;

namespace Pelrenia.Analysis;

public sealed record DeclaredPhasesFile(int SchemaVersion, IReadOnlyList<DeclaredPhase> Phases);
