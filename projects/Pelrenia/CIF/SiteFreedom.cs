namespace Pelrenia.CIF;

using System.Collections.Generic;

/// <summary>
/// Which directions a refinement may move an atom from a given site, derived from that
/// site's symmetry.
/// </summary>
public sealed record SiteFreedom ( int FreeCount, double[,] Projector, IReadOnlyList<SiteImage> Images );

/// <summary>
/// The image of a site under one symmetry operation.
/// </summary>
public sealed record SiteImage ( int OperationIndex, double X, double Y, double Z );
