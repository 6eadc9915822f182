namespace Pelrenia.SearchMatch
{
    using System.Text;

    /// <summary>
    /// Assembles σ fit scripts: an <c>Experimental</c> block (file, radiation, profile and
    /// background lines) followed by one <c>Phase</c> block per candidate carrying its
    /// unit cell, re-indented under the phase. Pure string building — no interpreter, no IO.
    /// </summary>
    public static class SearchMatchPhaseScriptBuilder
    {
        /// <summary>Default <c>psVoigt</c> seed line (Caglioti U/V/W, P, then the η coefficients).</summary>
        public const string DefaultProfileLine = "psVoigt 0.0001 0 0.02 0 0.5 0 0";

        /// <summary>
        /// Builds a σ fit script for simultaneous refinement of several phases
        /// over one experimental file.
        /// </summary>
        /// <param name="experimentalFileName">File name for the <c>Experimental</c> block.</param>
        /// <param name="lambda">Radiation wavelength (Å) for the <c>Lambda</c> line.</param>
        /// <param name="profileLine">
        /// <c>psVoigt</c> seed line. See <see cref="DefaultProfileLine"/>.
        /// </param>
        /// <param name="backgroundLine">
        /// σ background directive (e.g. <c>Chebyshev 50</c>, <c>ManualSelect 120 25 4</c>, or
        /// <c>ManualFix 72.1 80.0</c>). When empty, falls back to
        /// <c>Chebyshev <paramref name="backgroundFloor"/></c>.
        /// </param>
        /// <param name="backgroundFloor">Chebyshev value used when <paramref name="backgroundLine"/> is empty.</param>
        /// <param name="phases">One phase block per candidate (name, scale, cell, optional notice lines).</param>
        /// <param name="structureFactorThreshold">
        /// When positive, appended as a <c>Calculation</c> block so refinement ignores structure factors
        /// below this value.
        /// </param>
        public static string Build(
            string experimentalFileName,
            double lambda,
            string? profileLine,
            string backgroundLine,
            double backgroundFloor,
            IReadOnlyList<PhaseBlock> phases,
            double structureFactorThreshold = 0.0,
            double lambda2 = 0.0,
            double tau = 0.0,
            double monochromatorTwoTheta = 0.0)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(experimentalFileName);
            ArgumentNullException.ThrowIfNull(phases);

            // A blank profile line falls back to the default seed. Otherwise the line is only
            // trimmed, not validated.
            var profile = string.IsNullOrWhiteSpace(profileLine) ? DefaultProfileLine : profileLine.Trim();
            // A blank background line becomes "Chebyshev" plus the floor. A floor of 50 gives
            // "Chebyshev 50.0".
            var background = string.IsNullOrWhiteSpace(backgroundLine)
                ? "Chebyshev " + Num(backgroundFloor)
                : backgroundLine.Trim();

            // Single wavelength unless both lambda2 and tau are positive.
            var singleWavelength = !(lambda2 > 0.0) || !(tau > 0.0);
            // The block order is fixed: file, radiation, monochromator, profile, background, then
            // phases, then the optional Calculation block.
            var sb = new StringBuilder();
            sb.Append("Experimental \"").Append(experimentalFileName).Append("\"\n");
            sb.Append(ProfileFitScriptBuilder.BuildRadiation(lambda, lambda2, tau, singleWavelength)).Append('\n');
            // This line is always written. The default of 0 gives "MonochromatorTwoTheta 0.0".
            sb.Append('\t').Append("MonochromatorTwoTheta ").Append(Num(monochromatorTwoTheta))
                .Append(" // Lorentz/polarization\n");
            sb.Append('\t').Append(profile).Append('\n');
            sb.Append('\t').Append(background).Append('\n');

            foreach (var phase in phases)
            {
                // Phases without a cell block are dropped silently. Phases with no output produce
                // an Experimental block with no Phase.
                if (string.IsNullOrWhiteSpace(phase.CellBlock))
                {
                    continue;
                }

                AppendPhase(sb, phase);
            }

            // The threshold block goes after every phase. A zero or negative threshold omits it
            // entirely.
            if (structureFactorThreshold > 0.0)
            {
                sb.Append("Calculation\n");
                sb.Append('\t').Append("StructureFactorThreshold ")
                    .Append(Num(structureFactorThreshold)).Append('\n');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a two-theta interval estimation script: one candidate's unit cell over
        /// a 2θ window swept at <paramref name="step"/>, to read peak positions off the
        /// σ plot.
        /// </summary>
        public static string BuildIntervalEstimation(
            double lambda,
            double xi,
            double xf,
            double step,
            string? profileLine,
            string cellBlock,
            double lambda2 = 0.0,
            double tau = 0.0)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(cellBlock);

            var profile = string.IsNullOrWhiteSpace(profileLine) ? DefaultProfileLine : profileLine.Trim();
            // A dual wavelength needs both lambda2 and tau to be positive. NaN in either fails the
            // ">" test and also gives a single wavelength.
            var singleWavelength = !(lambda2 > 0.0) || !(tau > 0.0);

            var sb = new StringBuilder();
            // The file name and background are fixed, because this script only estimates peak
            // positions.
            sb.Append("Experimental \"estimate\"\n");
            sb.Append(ProfileFitScriptBuilder.BuildRadiation(lambda, lambda2, tau, singleWavelength)).Append('\n');
            sb.Append('\t').Append("MonochromatorTwoTheta 0 // to apply Lorentz correction\n");
            sb.Append('\t').Append(profile).Append('\n');
            sb.Append('\t').Append("Chebyshev 0\n");
            // xi, xf and step are written as given, without checking that xi < xf or that step >
            // 0.
            sb.Append('\t').Append("Interval ")
                .Append(Num(xi)).Append(' ').Append(Num(xf)).Append(' ').Append(Num(step)).Append('\n');
            sb.Append('\t').Append("Phase \"Estimate\"\n");
            sb.Append("\t\tScale 1\n");
            sb.Append(ReindentCellBlock(cellBlock));

            return sb.ToString();
        }

        /// <summary>
        /// Assembles a σ fit script whose experimental block body is taken verbatim
        /// (the wavelength and profile directives the caller supplies, e.g. from
        /// COD's <c>_pd_proc_info_datafile_block</c>), followed by the phase blocks.
        /// Empty child lines and phases without a cell are skipped.
        /// </summary>
        public static string BuildFromLines(
            string experimentalFileName,
            IReadOnlyList<string> experimentalChildLines,
            IReadOnlyList<PhaseBlock> phases)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(experimentalFileName);
            ArgumentNullException.ThrowIfNull(experimentalChildLines);
            ArgumentNullException.ThrowIfNull(phases);

            var sb = new StringBuilder();
            sb.Append("Experimental \"").Append(experimentalFileName).Append("\"\n");
            foreach (var line in experimentalChildLines)
            {
                // Blank child lines are skipped. The other lines are trimmed and then indented one
                // tab, so any indentation they carry is replaced.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                sb.Append('\t').Append(line.Trim()).Append('\n');
            }

            foreach (var phase in phases)
            {
                if (string.IsNullOrWhiteSpace(phase.CellBlock))
                {
                    continue;
                }

                AppendPhase(sb, phase);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Assembles a σ fit script that compares <paramref name="experimentalFileName"/>
        /// against one <c>Phase</c> carrying the candidate's unit cell.
        /// </summary>
        /// <param name="experimentalFileName">File name for the <c>Experimental</c> block.</param>
        /// <param name="lambda">Radiation wavelength (Å) for the <c>Lambda</c> line.</param>
        /// <param name="profileLine">
        /// <c>psVoigt</c> seed line. See <see cref="DefaultProfileLine"/>.
        /// </param>
        /// <param name="backgroundLine">σ background directive (e.g. <c>Chebyshev 50</c> or <c>ManualFix 72.1 80.0</c>). When empty, falls back to <c>Chebyshev <paramref name="backgroundFloor"/></c>.</param>
        /// <param name="backgroundFloor">Chebyshev value used when <paramref name="backgroundLine"/> is empty.</param>
        /// <param name="phaseName">Phase label (becomes the curve title and <c>Phase_Name</c> prefix).</param>
        /// <param name="scaleSeed">Phase scale seed (the best QM score, or comparable).</param>
        /// <param name="cellBlock">
        /// Cell lines from <see cref="SearchMatchCell.EmitCellBlock"/>;
        /// re-indented here to the <c>Phase</c> block's level.
        /// </param>
        public static string Build(
            string experimentalFileName,
            double lambda,
            string? profileLine,
            string? backgroundLine,
            double backgroundFloor,
            string? phaseName,
            double scaleSeed,
            string cellBlock)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(cellBlock);

            // This overload forwards only the first six settings. The structure-factor threshold,
            // lambda2, tau and monochromator angle take their defaults of 0, so the script is
            // always single-wavelength.
            return Build(
                experimentalFileName,
                lambda,
                profileLine,
                backgroundLine,
                backgroundFloor,
                [new PhaseBlock(phaseName ?? string.Empty, scaleSeed, cellBlock)]);
        }

        /// <param name="Name">Phase name (default <c>Phase</c> when empty).</param>
        /// <param name="ScaleSeed">Scale seed for this phase.</param>
        /// <param name="CellBlock">
        /// σ cell lines. Each non-empty, non-comment line is written under the
        /// <c>Phase</c> block with two extra leading tabs.
        /// </param>
        /// <param name="ProfileLines">
        /// Optional per-phase profile lines (one per line, trimmed and written at the
        /// <c>Phase</c> block's child level); when absent, the phase is emitted
        /// without phase-level profile lines.
        /// </param>
        public readonly record struct PhaseBlock(
            string Name,
            double ScaleSeed,
            string CellBlock,
            string? ProfileLines = null)
        {
            /// <summary>Optional leading text emitted as indented lines before <c>Scale</c>, one entry per line.</summary>
            public IReadOnlyList<string>? Notice { get; init; }
        }

        private static void AppendPhase(StringBuilder sb, PhaseBlock phase)
        {
            // A blank name becomes "Phase". Several unnamed phases therefore share the same label.
            var name = string.IsNullOrWhiteSpace(phase.Name) ? "Phase" : phase.Name.Trim();
            sb.Append('\t').Append("Phase \"").Append(name).Append("\"\n");
            // Notices come before Scale, then the cell, then the per-phase profile lines. This
            // matches the order described on PhaseBlock.
            if (phase.Notice is { Count: > 0 })
            {
                foreach (var note in phase.Notice)
                {
                    if (!string.IsNullOrWhiteSpace(note))
                    {
                        sb.Append("\t\t").Append(note.Trim()).Append('\n');
                    }
                }
            }

            sb.Append("\t\tScale ").Append(Num(phase.ScaleSeed)).Append('\n');
            sb.Append(ReindentCellBlock(phase.CellBlock));
            if (!string.IsNullOrWhiteSpace(phase.ProfileLines))
            {
                // Splitting on '\n' and then trimming also removes a trailing '\r' from CRLF
                // input.
                foreach (var pl in phase.ProfileLines.Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(pl))
                    {
                        sb.Append("\t\t").Append(pl.Trim()).Append('\n');
                    }
                }
            }
        }

        /// <summary>
        /// Writes each non-empty, non-comment line of the cell block with two extra
        /// leading tabs, so it sits under the <c>Phase</c> block.
        /// </summary>
        private static string ReindentCellBlock(string cellBlock)
        {
            var sb = new StringBuilder();
            // CRLF is normalised first, so Windows line endings leave no stray '\r' in the output.
            foreach (var raw in cellBlock.Replace("\r\n", "\n").Split('\n'))
            {
                // Only trailing space is trimmed. A line's own leading indent is kept, and the two
                // tabs are added in front of it.
                var line = raw.TrimEnd();
                // A line counts as a comment when its first non-blank characters are "//". A "//"
                // later in the line is kept.
                if (line.Length == 0 || line.TrimStart().StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                sb.Append("\t\t").Append(line).Append('\n');
            }

            return sb.ToString();
        }

        private static readonly System.Globalization.CultureInfo Inv =
            System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point. At least one decimal is written and at
        /// most eight, so 50 becomes "50.0" and 0.000123456789 becomes "0.00012346".
        /// </summary>
        private static string Num(double value) => value.ToString("0.0#######", Inv);
    }
}
