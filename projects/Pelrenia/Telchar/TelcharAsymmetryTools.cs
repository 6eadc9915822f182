namespace Pelrenia.Telchar;

using System.Collections.Generic;
using System.Linq;

using Pelrenia.Objects;


/// <summary>
/// Profile detection, asymmetric-peak analysis, split-keyword rule
/// and the shared asym declarations.
/// </summary>
internal static class TelcharAsymmetryTools
{
	private static readonly HashSet<string> SplittableProfiles
		= new HashSet<string>( System.StringComparer.OrdinalIgnoreCase ) { "psVoigt", "Gauss", "Lorentz" };

	private const string VoigtKeyword  = "Voigt";
	private const string SplitKeyword  = "Split";
	private const string CircleKeyword = "Circle";


	/// <summary>
	/// Finds the first peak shape that sits directly inside an <c>Experimental</c>
	/// block. Containers are tracked on a stack of (indentation, isExperimental)
	/// pairs; a line at or left of a container's indentation closes it.
	/// </summary>
	public static ExperimentalProfile FindExperimentalProfile( string sin )
	{
		// For empty input, the result carries line index -1 and an empty word, the same as when no
		// profile is found.
		if ( string.IsNullOrEmpty( sin ) )
			return new ExperimentalProfile( ExperimentalProfileKind.None, -1, "" );

		string nl   = TelcharTextTools.DetectNewLine( sin );
		string[] lines = sin.Split( nl );

		// stack entry: (indentation of opener, is Experimental container?)
		var stack = new Stack<(int Indent, bool IsExperimental)>();

		for ( int i = 0; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			// Lines with no word neither open nor close blocks.
			if ( word.Length == 0 ) continue;

			// a line at indentation <= a container's own indentation closes it
			while ( stack.Count > 0 && stack.Peek().Indent >= indentSize )
				stack.Pop();

			// The test runs before the current line is pushed, so the Experimental line itself is
			// never taken as a profile.
			bool inExperimental = stack.Count > 0 && stack.Peek().IsExperimental;

			if ( inExperimental ) {
				if ( SplittableProfiles.Contains( word ) )
					return new ExperimentalProfile( ExperimentalProfileKind.Splittable, i, word );
				if ( word.Equals( VoigtKeyword, System.StringComparison.OrdinalIgnoreCase ) )
					return new ExperimentalProfile( ExperimentalProfileKind.Voigt, i, word );
			}

			// Only containers are pushed, so a profile nested under a non-container line inside
			// Experimental still sees Experimental on top. A nested Phase or Cell shadows it.
			if ( IsContainer( word, out var isExp ) )
				stack.Push( (indentSize, isExp) );
		}

		return new ExperimentalProfile( ExperimentalProfileKind.None, -1, "" );
	}


	/// <summary>
	/// Every peak shape declaration that sits directly inside a <c>Phase</c>, in file
	/// order.
	/// </summary>
	public static List<PhaseProfile> FindPhaseProfiles( string sin )
	{
		var result = new List<PhaseProfile>();
		if ( string.IsNullOrEmpty( sin ) ) return result;

		string[] lines = sin.Split( TelcharTextTools.DetectNewLine( sin ) );
		var stack = new Stack<(int Indent, string Word, int Line)>();

		for ( int i = 0; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			if ( word.Length == 0 ) continue;

			while ( stack.Count > 0 && stack.Peek().Indent >= indentSize )
				stack.Pop();

			if ( stack.Count > 0 && stack.Peek().Word.Equals( "Phase", System.StringComparison.OrdinalIgnoreCase ) ) {

				ExperimentalProfileKind kind = SplittableProfiles.Contains( word )                          ? ExperimentalProfileKind.Splittable
				             : word.Equals( VoigtKeyword, System.StringComparison.OrdinalIgnoreCase )        ? ExperimentalProfileKind.Voigt
				             :                                                                                 ExperimentalProfileKind.None;

				if ( kind != ExperimentalProfileKind.None ) {
					// A phase standing in a simulation is a decoy.
					bool decoy = System.Linq.Enumerable.Any( stack, s
						=> s.Word.Equals( "Simulation",     System.StringComparison.OrdinalIgnoreCase )
						|| s.Word.Equals( "DataSimulation", System.StringComparison.OrdinalIgnoreCase ) );
					// A Stack enumerates from top to bottom, so Last gives the outermost open
					// block, while Peek gives the enclosing Phase line.
					result.Add( new PhaseProfile( stack.Peek().Line, i, kind, word, decoy,
						System.Linq.Enumerable.Last( stack ).Line ) );
				}
			}

			// Every non-blank line is pushed, not only containers, so a profile counts only when
			// it is an immediate child of the Phase line.
			stack.Push( (indentSize, word, i) );
		}

		return result;
	}


	/// <summary>
	/// The existing correction, if any: a <c>Circle</c> in the experimental container
	/// wins, otherwise any profile carrying a <c>Split</c> child.
	/// </summary>
	public static string? FindExistingPhaseAsymmetryCorrection( string sin, System.Collections.Generic.IReadOnlyList<PhaseProfile> targets )
	{
		// An existing Circle takes precedence over any Split child.
		if ( HasCircleInExperimental( sin ) ) return CircleKeyword;
		foreach ( var target in targets )
			if ( HasSplitChild( sin, target.ProfileLineIndex ) ) return SplitKeyword;
		return null;
	}


	/// <summary>
	/// Three identifiers shared by every split / circle. They are not unique: every
	/// phase reads the same three variables, which is what ties the f-values together.
	/// </summary>
	public static string[] ChooseSharedSplitIdentifiers( IPelreniaTextServices services, string sin )
	{
		var taken = new System.Collections.Generic.HashSet<string>( System.StringComparer.OrdinalIgnoreCase );
		if ( !string.IsNullOrEmpty( sin ) )
			foreach ( var field in services.ReadVariableExplicit( sin ) )
				if ( !string.IsNullOrWhiteSpace( field.Identifier ) )
					taken.Add( field.Identifier.Trim() );

		var ids = new string[] { "asym0", "asym1", "asym2" };
		for ( int i = 0; i < ids.Length; i++ ) {
			int guard = 0;
			while ( taken.Contains( ids[ i ] ) && guard++ < 100 ) ids[ i ] = services.AddIndexToIdentifier( ids[ i ] );
			// Claiming the chosen name stops a later identifier from being renamed onto it.
			taken.Add( ids[ i ] );
		}
		return ids;
	}


	/// <summary>
	/// One <c>Split <c>id</c> <c>id</c> <c>id</c></c> at the head of every peak
	/// shape, in the same identifiers, followed by their declarations at the end.
	/// </summary>
	public static string InsertSharedSplitInPhases( string sin, System.Collections.Generic.IReadOnlyList<int> profileLineIndices, System.Collections.Generic.IReadOnlyList<string> identifiers )
	{
		if ( string.IsNullOrEmpty( sin ) || profileLineIndices == null || profileLineIndices.Count == 0
			|| identifiers == null || identifiers.Count != 3 ) return sin;

		string result = sin;
		string content = $"{SplitKeyword} {identifiers[0]} {identifiers[1]} {identifiers[2]}";
		// bottom-up keeps the earlier line indices valid as lines are inserted
		foreach ( int idx in System.Linq.Enumerable.OrderByDescending( profileLineIndices, i => i ) ) {
			var next = InsertProfileChild( result, idx, content );
			// A single failed insertion abandons the whole edit and returns the original input, so
			// no phase gets a partial set.
			if ( next == result ) return sin;
			result = next;
		}

		return AppendSharedDeclarations( result, identifiers );
	}


	/// <summary>
	/// One <c>Circle</c> as a child of every given phase, in the same identifiers,
	/// followed by their declarations at the end.
	/// </summary>
	public static string InsertSharedCircleInPhases( string sin, System.Collections.Generic.IReadOnlyList<int> phaseLineIndices, System.Collections.Generic.IReadOnlyList<string> identifiers )
	{
		if ( string.IsNullOrEmpty( sin ) || phaseLineIndices == null || phaseLineIndices.Count == 0
			|| identifiers == null || identifiers.Count != 3 ) return sin;

		string result  = sin;
		string content = $"{CircleKeyword} {identifiers[0]} {identifiers[1]} {identifiers[2]}";

		// bottom-up keeps the earlier line indices valid as lines are inserted
		foreach ( int idx in System.Linq.Enumerable.OrderByDescending( System.Linq.Enumerable.Distinct( phaseLineIndices ), i => i ) ) {
			var next = TelcharPreferredOrientationTools.InsertPhaseChild( result, idx, content );
			// As with Split, the edit is all or nothing.
			if ( next == result ) return sin;
			result = next;
		}

		return AppendSharedDeclarations( result, identifiers );
	}


	/// <summary>The lines of a shared Split's correction: the declarations of its shared identifiers, which carry its refined values.</summary>
	public static IReadOnlyList<int> SharedSplitLines( string sin, System.Collections.Generic.IReadOnlyList<string> identifiers ) => FindVariableDeclarationLines( sin, identifiers );

	/// <summary>
	/// <c>name = value</c> declaration lines that define any of the given names.
	/// </summary>
	public static List<int> FindVariableDeclarationLines( string sin, System.Collections.Generic.IReadOnlyList<string> identifiers )
	{
		var result = new List<int>();
		if ( string.IsNullOrEmpty( sin ) || identifiers == null ) return result;

		string[] lines = sin.Split( TelcharTextTools.DetectNewLine( sin ) );
		for ( int i = 0; i < lines.Length; i++ ) {
			var (indent, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			// Only column-zero lines that contain an equals sign anywhere are counted, and names
			// are matched case-insensitively.
			if ( indent == 0 && word.Length > 0 && lines[ i ].Contains( '=' )
				&& System.Linq.Enumerable.Any( identifiers, id => id.Equals( word, System.StringComparison.OrdinalIgnoreCase ) ) )
				result.Add( i );
		}
		return result;
	}


	private static string AppendSharedDeclarations( string result, System.Collections.Generic.IReadOnlyList<string> identifiers )
	{
		string nl = TelcharTextTools.DetectNewLine( result );
		var out2  = new System.Text.StringBuilder( result );
		// A trailing "\n" covers both LF and CRLF endings. Without one, a newline is added so the
		// first declaration starts on its own line.
		if ( !result.EndsWith( '\n' ) ) out2.Append( nl );
		foreach ( string id in identifiers )
			out2.Append( id ).Append( " = 0" ).Append( nl );
		return out2.ToString();
	}


	/// <summary>
	/// True for blocks whose word names a refinement container. Sets
	/// <paramref name="isExperimental"/> when the block is the Experimental block.
	/// </summary>
	private static bool IsContainer( string word, out bool isExperimental )
	{
		isExperimental = word.Equals( "Experimental", System.StringComparison.OrdinalIgnoreCase );
		return isExperimental
			|| word.Equals( "Simulation",     System.StringComparison.OrdinalIgnoreCase )
			|| word.Equals( "DataSimulation", System.StringComparison.OrdinalIgnoreCase )
			|| word.Equals( "Phase",          System.StringComparison.OrdinalIgnoreCase )
			|| word.Equals( "Cell",           System.StringComparison.OrdinalIgnoreCase );
	}


	/// <summary>
	/// True when the profile at <paramref name="profileLineIndex"/> already has a
	/// <c>Split</c> child block.
	/// </summary>
	public static bool HasSplitChild( string sin, int profileLineIndex )
		=> FindSplitChildLine( sin, profileLineIndex ) >= 0;


	/// <summary>
	/// Line index of a <c>Split</c> child block belonging to the profile at
	/// <paramref name="profileLineIndex"/>, or -1 if there is none.
	/// </summary>
	public static int FindSplitChildLine( string sin, int profileLineIndex )
	{
		if ( string.IsNullOrEmpty( sin ) || profileLineIndex < 0 ) return -1;

		string[] lines = sin.Split( TelcharTextTools.DetectNewLine( sin ) );
		if ( profileLineIndex >= lines.Length ) return -1;

		int profileIndent = TelcharTextTools.ReadIndentAndWord( lines[ profileLineIndex ] ).Indent;

		for ( int i = profileLineIndex + 1; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );

			if ( word.Length == 0 ) continue;                         // a comment - skip
			if ( indentSize <= profileIndent ) break;                  // left the profile

			if ( word.Equals( SplitKeyword, System.StringComparison.OrdinalIgnoreCase ) )
				return i;
		}

		return -1;
	}


	/// <summary>
	/// True when the Experimental block already has a <c>Circle</c> child anywhere
	/// inside it.
	/// </summary>
	public static bool HasCircleInExperimental( string sin )
		=> FindCircleLine( sin ) >= 0;


	/// <summary>
	/// Line index of a <c>Circle</c> child inside the Experimental block, or -1.
	/// </summary>
	public static int FindCircleLine( string sin )
	{
		if ( string.IsNullOrEmpty( sin ) ) return -1;

		string[] lines = sin.Split( TelcharTextTools.DetectNewLine( sin ) );
		// Only the first Experimental line in the file is searched.
		if ( !TryFindExperimental( lines, out int expLine, out int expIndent ) ) return -1;

		for ( int i = expLine + 1; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			if ( word.Length == 0 ) continue;
			if ( indentSize <= expIndent ) break;

			if ( word.Equals( CircleKeyword, System.StringComparison.OrdinalIgnoreCase ) )
				return i;
		}

		return -1;
	}


	/// <summary>
	/// True when the profile at <paramref name="profileLineIndex"/> already has a
	/// <c>Split</c> child or the Experimental block already has a <c>Circle</c>.
	/// </summary>
	public static bool HasAnyAsymmetryCorrection( string sin, int profileLineIndex )
		=> HasSplitChild( sin, profileLineIndex ) || HasCircleInExperimental( sin );


	/// <summary>
	/// Inserts a new child line ahead of the first non-blank child of the profile at
	/// <paramref name="profileLineIndex"/>, at that child's indentation
	/// (or a tab deeper than the profile if the profile has no children).
	/// </summary>
	public static string InsertProfileChild( string sin, int profileLineIndex, string childContent )
	{
		if ( string.IsNullOrEmpty( sin ) || profileLineIndex < 0 ) return sin;

		string nl = TelcharTextTools.DetectNewLine( sin );
		string[] lines = sin.Split( nl );
		if ( profileLineIndex >= lines.Length ) return sin;

		var (profileIndent, profileWord) = TelcharTextTools.ReadIndentAndWord( lines[ profileLineIndex ] );
		if ( profileWord.Length == 0 ) return sin;

		string? indent = null;
		for ( int i = profileLineIndex + 1; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			if ( word.Length == 0 ) continue;
			if ( indentSize <= profileIndent ) break;

			indent = TelcharTextTools.LeadingWhitespace( lines[ i ] );
			break;
		}

		// With no child lines, the new child goes one tab deeper than the profile.
		indent ??= TelcharTextTools.LeadingWhitespace( lines[ profileLineIndex ] ) + "\t";

		var list = new List<string>( lines );
		// The new line goes directly after the profile line, ahead of its existing children.
		list.Insert( profileLineIndex + 1, indent + childContent );
		return string.Join( nl, list );
	}


	/// <summary>
	/// Scores the asymmetric peaks against the fitted profile. A peak counts only if
	/// both flanks carry model intensity, the two flank residuals have opposite signs,
	/// and the weaker flank reaches <paramref name="flankSigma"/>.
	/// </summary>
	public static AsymmetryAnalysis AnalyzeAsymmetry( double[] x, double[] y, double[] yc,
		System.Collections.Generic.IReadOnlyList<(double Position, double Width)> peaks,
		double innerFactor, double outerFactor, double flankSigma, int minPeaks, double angleLenience )
	{
		if ( x == null || y == null || yc == null || peaks == null || peaks.Count == 0 )
			return default;

		// Only the common prefix of the three arrays is scanned.
		int n = System.Math.Min( x.Length, System.Math.Min( y.Length, yc.Length ) );
		// Fewer than four points yields the default analysis, in which nothing is asymmetric and
		// all counts are zero.
		if ( n < 4 ) return default;

		// per-peak net signed strength: residual area / sqrt(area of the model)
		var asym     = new System.Collections.Generic.List<(double Pos, double Strength, int Sign)>();
		int possible = 0;
		foreach ( var peak in peaks ) {
			double p = peak.Position, w = peak.Width;
			// The negated form also rejects a NaN width.
			if ( !( w > 0 ) ) continue;

			double inner = innerFactor * w, outer = outerFactor * w;
			// LowerBound requires x sorted ascending. Each wing is the half-open index range [p -
			// outer, p - inner) or [p + inner, p + outer). If innerFactor >= outerFactor, the
			// range is empty, ModelArea is zero, and the peak is skipped.
			var left  = IntegrateResidual( y, yc, LowerBound( x, n, p - outer ), LowerBound( x, n, p - inner ) );
			var right = IntegrateResidual( y, yc, LowerBound( x, n, p + inner ), LowerBound( x, n, p + outer ) );
			if ( left.ModelArea <= 0 || right.ModelArea <= 0 ) continue;

			possible++;

			// Each wing is taken as its own signed strength (residual / sqrt(model)).
			// The two wings must be opposed for the peak to count as asymmetric.
			double signedLeft  = left.Residual  / System.Math.Sqrt( left.ModelArea );
			double signedRight = right.Residual / System.Math.Sqrt( right.ModelArea );

			// The product is negative only when the two wings have opposite signs. A zero or NaN
			// wing fails the test, so that peak is dropped.
			if ( !( signedLeft * signedRight < 0 ) ) continue;

			double strength = System.Math.Min( System.Math.Abs( signedLeft ), System.Math.Abs( signedRight ) );
			// The negated form also rejects a NaN strength.
			if ( !( strength >= flankSigma ) ) continue;

			// The sign follows the left wing, and the right wing is the opposite by construction.
			int sign = signedLeft > 0 ? 1 : -1;

			asym.Add( (p, strength, sign) );
		}

		if ( asym.Count == 0 )
			return new AsymmetryAnalysis( false, 0, possible, 0, 0, 0, 0 );

		double posSum = System.Linq.Enumerable.Sum( asym.Where( a => a.Sign > 0 ), a => a.Strength );
		double negSum = System.Linq.Enumerable.Sum( asym.Where( a => a.Sign < 0 ), a => a.Strength );
		// A tie goes to the positive sign.
		int majority  = posSum >= negSum ? 1 : -1;
		double mean   = System.Linq.Enumerable.Average( asym, a => a.Strength );
		var lh        = LowHighMeanStrength( asym );

		// asymmetric if there are enough peaks AND they are strong enough
		bool countsOk   = asym.Count >= minPeaks;
		// The low-angle half must reach a fraction of the high-angle half. For example, LowMean 2,
		// HighMean 4 and lenience 0.5 give 2 >= 2, which passes.
		bool strengthOk = lh.LowMean >= lh.HighMean * angleLenience;

		return new AsymmetryAnalysis( countsOk & strengthOk, asym.Count, possible, majority, lh.LowMean, lh.HighMean, mean );
	}


	// the asymmetric-peak count alone decides
	public static bool ShouldTryCorrection( AsymmetryAnalysis analysis, int minPeaks )
		=> analysis.AsymmetricPeakCount >= minPeaks;


	// gate on the residual only with fewer than two phases outside a simulation
	public static bool ShouldGateOnResidual( int phasesOutsideSimulation )
		=> phasesOutsideSimulation < 2;


	/// <summary>
	/// Number of Phase blocks that are NOT inside a Simulation/DataSimulation block.
	/// </summary>
	public static int CountPhasesOutsideSimulation( string sin )
	{
		if ( string.IsNullOrEmpty( sin ) ) return 0;

		int result = 0;
		var stack  = new Stack<(int Indent, string Word)>();
		foreach ( string raw in sin.Split( TelcharTextTools.DetectNewLine( sin ) ) ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( raw );
			if ( word.Length == 0 ) continue;

			while ( stack.Count > 0 && stack.Peek().Indent >= indentSize )
				stack.Pop();

			// A Phase counts when no enclosing open block is a Simulation or DataSimulation. Any
			// depth of nesting excludes it.
			if ( word.Equals( "Phase", System.StringComparison.OrdinalIgnoreCase )
				&& !System.Linq.Enumerable.Any( stack, s
					=> s.Word.Equals( "Simulation",     System.StringComparison.OrdinalIgnoreCase )
					|| s.Word.Equals( "DataSimulation", System.StringComparison.OrdinalIgnoreCase ) ) )
				result++;

			stack.Push( (indentSize, word) );
		}
		return result;
	}


	private static (double LowMean, double HighMean) LowHighMeanStrength( System.Collections.Generic.List<(double Pos, double Strength, int Sign)> asym )
	{
		// With a single peak, both means equal its strength. The lenience test then passes
		// whenever angleLenience is at most 1.
		if ( asym.Count < 2 ) {
			double d = asym.Count == 1 ? asym[ 0 ].Strength : 0.0;
			return (d, d);
		}

		var sorted = asym.OrderBy( a => a.Pos ).ToList();
		int half = sorted.Count / 2;

		double low = 0, high = 0;
		for ( int i = 0; i < half; i++ ) low += sorted[ i ].Strength;
		for ( int i = sorted.Count - half; i < sorted.Count; i++ ) high += sorted[ i ].Strength;

		// With an odd count the middle peak falls in neither half. For example, five peaks give
		// half = 2, so the means use sorted indices 0 and 1 against 3 and 4.
		return (low / half, high / half);
	}


	private static (double Residual, double ModelArea) IntegrateResidual( double[] y, double[] yc, int lo, int hi )
	{
		double residual = 0, model = 0;
		for ( int i = lo; i < hi; i++ ) {
			residual += y[ i ] - yc[ i ];
			// The residual sums every point, but the model area sums only positive calculated
			// values, so the square root of the area is never taken of a negative number.
			if ( yc[ i ] > 0 ) model += yc[ i ];
		}
		return (residual, model);
	}


	private static bool TryFindExperimental( string[] lines, out int expLine, out int expIndent )
	{
		expLine = -1; expIndent = 0;
		for ( int i = 0; i < lines.Length; i++ ) {
			var (indentSize, word) = TelcharTextTools.ReadIndentAndWord( lines[ i ] );
			if ( word.Length == 0 ) continue;
			if ( word.Equals( "Experimental", System.StringComparison.OrdinalIgnoreCase ) ) {
				expLine = i; expIndent = indentSize;
				return true;
			}
		}
		return false;
	}


	private static int LowerBound( double[] x, int n, double target )
	{
		int lo = 0, hi = n;
		while ( lo < hi ) {
			int mid = ( lo + hi ) >> 1;
			if ( x[ mid ] < target ) lo = mid + 1; else hi = mid;
		}
		// The result is the first index whose x is at least target, or n if there is none.
		return lo;
	}
}
