using System.Text.RegularExpressions;
using Pelrenia.ProcessCodeBasic;
using NodeType = Pelrenia.ProcessCodeBasic.ProcessTextServices.NodeType;
using Pelrenia.Basic;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Results.Microstructure;
using Pelrenia.Objects;
using Pelrenia.Objects.Crystallography;

namespace Pelrenia.Telchar;

/// <summary>
/// Pure predicates used before enabling an "r" refinement marker on a parameter token.
/// </summary>
internal sealed class TelcharRefinementPolicy
{
    private readonly bool refineInstrumentParameters;
    private readonly bool isLatticeStandard;
    // When false, atom positions are blocked. When true, the symmetry-free coordinates
    // of atoms outside rigid bodies are refined.
    private readonly bool refineAtomPositions;
    // When true, profile parameters inside the Experimental block are free.
    private readonly bool profileInExperimental;
    private readonly bool refineU;
    private readonly bool profileFitOnlyScale;
    // Block kind per zero-based text line.
    private readonly Dictionary<int, TelcharBlock> lineBlock;
    private readonly Dictionary<int, string> lineWord;
    // Number of parameters following the keyword on its line, from <see cref="TelcharTextTools.ComputeLineParameterCounts"/>.
    private readonly Dictionary<int, int> lineNumberCount;
    // Phase line index for each parameter line, or -1 outside any Phase block.
    private readonly Dictionary<int, int> lineToPhase;
    // Lines inside the Simulation block.
    private readonly HashSet<int> simulationLines;
    private readonly HashSet<int> atomLines;
    // Lines of void-symbol intervals: their tokens are blocked.
    private readonly HashSet<int> voidLines;

    // Lines that introduce a Site element of a Cell block.
    private readonly HashSet<int> siteLines;
    private readonly HashSet<int> hydrogenSites;
    // Atom lines carrying a label.
    private readonly HashSet<int> atomHasLabel;
    private readonly HashSet<int> atomHasUiso;
    // Atom lines whose U parameter is a model object rather than a numerical Uiso value.
    private readonly HashSet<int> atomUisoModel;
    // Per Uanis line, per anisotropic component {line, index}: constrained components are not free.
    private readonly HashSet<(int line, int index)> blockedUanisComponents;
    private readonly HashSet<(int line, int coord)> freePositionCoords;
    private readonly HashSet<int> rigidPositionAtoms;
    private readonly HashSet<(int line, int index)> blockedRigidComponents;
    // Phases with a Cell (structure) block and phases with at least one atom.
    // A free Scale applies only to a phase in both sets.
    private readonly HashSet<int> phasesWithCell;
    private readonly HashSet<int> phasesWithAtom;
    // Strongest Radiation line of an Experimental block: its weight stays fixed while
    // the weights of the other Radiation lines may refine.
    private readonly int radiationMaxIntensityLine;
    public bool HasCell
    {
        get;
    }

    /// <summary>True when the text has an Experimental-block Zero parameter.</summary>
    public bool HasZeroInExperimental { get; }

    /// <summary>True when the text has an Experimental-block Displacement parameter.</summary>
    public bool HasDisplacementInExperimental { get; }

    /// <summary>True when the text has an Experimental-block baseline word (e.g. Background).</summary>
    public bool HasBaselineFunctionInExperimental { get; }

    /// <summary>True when the text has an Experimental-block Polarization parameter.</summary>
    public bool HasPolarizationInExperimental { get; }

    /// <summary>True when the text has an Experimental-block Monochromator parameter.</summary>
    public bool HasMonochromatorInExperimental { get; }

    /// <summary>True when the text has a Cell block, false when there is none (profile-fit refinement).</summary>
    public bool IsProfileFit => !HasCell;

    /// <summary>True when at least one phase has an atom.</summary>
    public bool HasPhaseWithCellAndAtoms => phasesWithAtom.Count > 0;

    /// <summary>
    /// True when the phase has both a Cell block (structure) and at least one atom.
    /// A Scale of a phase not satisfying this is blocked.
    /// </summary>
    public bool IsRietveldPhase(int phaseLineIndex)
    {
        return phasesWithCell.Contains(phaseLineIndex) && phasesWithAtom.Contains(phaseLineIndex);
    }

    public bool IsAtomLine(int line)
    {
        return atomLines.Contains(line);
    }

    /// <summary>True for lines inside the Simulation block.</summary>
    public bool IsInSimulationBlock(int line)
    {
        return simulationLines.Contains(line);
    }

    /// <summary>
    /// Order of the occupancy parameter on an atom line: 3, or 4 when the line has a label;
    /// -1 for other lines and for Site elements.
    /// </summary>
    public int OccupancyOrder(int line)
    {
        if (!atomLines.Contains(line) || siteLines.Contains(line))
        {
            return -1;
        }
        if (!atomHasLabel.Contains(line))
        {
            return 3;
        }
        return 4;
    }

    public bool AtomHasUiso(int line)
    {
        return atomHasUiso.Contains(line);
    }

    public bool AtomUisoHasModel(int line)
    {
        return atomUisoModel.Contains(line);
    }

    /// <summary>
    /// True when an atom outside the Simulation block has a Uiso parameter.
    /// </summary>
    public bool HasConvertibleIsotropicAtom
    {
        get
        {
            foreach (var atomLine in atomHasUiso)
            {
                if (!simulationLines.Contains(atomLine))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Builds the policy from the text through <see cref="IPelreniaTextServices"/>, so the
    /// parameter grammar stays in exactly one place.
    /// </summary>
    /// <param name="refineInstrumentParameters">When false, instrument parameters of the
    /// Experimental block other than baseline, profile and marker-driven ones stay fixed.</param>
    /// <param name="refineAtomPositions">When true, symmetry-free atom coordinates are refined.</param>
    /// <param name="profileInExperimental">When true, Experimental profile parameters are free.</param>
    /// <param name="refineU">
    /// When true (default) numeric Uiso is refined; when false it stays blocked.
    /// </param>
    /// <param name="profileFitOnlyScale">When true, only Scale parameters are free.</param>
    public TelcharRefinementPolicy(
        IPelreniaTextServices services,
        string text,
        bool refineInstrumentParameters,
        bool isLatticeStandard,
        bool refineAtomPositions = false,
        bool profileInExperimental = false,
        bool refineU = true,
        bool profileFitOnlyScale = false)
    {
        lineBlock = new Dictionary<int, TelcharBlock>();
        lineWord = new Dictionary<int, string>();
        lineNumberCount = new Dictionary<int, int>();
        lineToPhase = new Dictionary<int, int>();
        simulationLines = new HashSet<int>();
        atomLines = new HashSet<int>();
        voidLines = new HashSet<int>();
        siteLines = new HashSet<int>();
        hydrogenSites = new HashSet<int>();
        atomHasLabel = new HashSet<int>();
        atomHasUiso = new HashSet<int>();
        atomUisoModel = new HashSet<int>();
        blockedUanisComponents = new HashSet<(int line, int index)>();
        freePositionCoords = new HashSet<(int line, int coord)>();
        rigidPositionAtoms = new HashSet<int>();
        blockedRigidComponents = new HashSet<(int line, int index)>();
        phasesWithCell = new HashSet<int>();
        phasesWithAtom = new HashSet<int>();
        this.refineInstrumentParameters = refineInstrumentParameters;
        this.isLatticeStandard = isLatticeStandard;
        this.refineAtomPositions = refineAtomPositions;
        this.profileInExperimental = profileInExperimental;
        this.refineU = refineU;
        this.profileFitOnlyScale = profileFitOnlyScale;
        radiationMaxIntensityLine = -1;

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // Value of the first-order number token of each line.
        var valueByOffset = new Dictionary<int, double>();
        var tokenList = TelcharTextTools.EnumerateNumberTokens(services, text);
        var tokenLines = new int[tokenList.Count];
        for (int i = 0; i < tokenList.Count; i++)
        {
            // Number tokens carry only character offsets, so each is mapped to its zero-based line
            // by counting the newlines before it; line keys must match those used by lineBlock and
            // lineWord.
            tokenLines[i] = TelcharTextTools.CountNewlines(text, tokenList[i].Offset);
        }
        var tokenOrders = TelcharTextTools.ComputeTokenOrders(services, text, tokenList, tokenLines);
        for (int i = 0; i < tokenList.Count; i++)
        {
            // Only the first-order number of each line is kept, so valueByOffset holds one value
            // per line despite its name; a later Radiation weight lookup relies on that single
            // value.
            if (tokenOrders[i] == 1 && TryParseTokenValue(text, tokenList[i], out double value))
            {
                valueByOffset[tokenLines[i]] = value;
            }
        }
        foreach (var pair in TelcharTextTools.ComputeLineParameterCounts(services, text))
        {
            lineNumberCount[pair.Key] = pair.Value;
        }

        var hasZero = false;
        var hasDisplacement = false;
        var hasBaseline = false;
        var hasPolarization = false;
        var hasMonochromator = false;
        var inCell = false;

        // Parameter spans grouped by line, in enumeration order.
        var spansByLine = new Dictionary<int, List<ParameterSpan>>();
        // The text is passed by reference to the enumerator, so later offsets into text refer to
        // whatever text holds after this call; spans are grouped before the line scan because the
        // scan needs all spans of a line at once.
        foreach (ParameterSpan span in services.EnumerateParameterSpans(ref text))
        {
            if (!spansByLine.TryGetValue(span.Line, out List<ParameterSpan>? list))
            {
                spansByLine[span.Line] = list = new List<ParameterSpan>();
            }
            list.Add(span);
        }

        // Space group of the Cell block being read, and the space group of each atom line.
        var currentSpaceGroup = string.Empty;
        var spaceGroupByAtomLine = new Dictionary<int, string>();
        var atomCoordinateByLine = new Dictionary<int, (double x, double y, double z)>();
        var uanisLinks = new List<(int line, int atomLine)>();
        var siteAtoms = new Dictionary<int, List<string>>();
        var blockStack = new Stack<(int indent, TelcharBlock block, int lineIndex)>();
        var voidIndent = -1;
        var currentCellLine = -1;
        var lastAtomLine = -1;
        var lastAtomIndent = int.MinValue;
        var labelByCellAndName = new Dictionary<(int CellLine, string Name), int>();
        var rigidScans = new List<RigidBodyScan>();
        RigidBodyScan? activeRigidScan = null;
        var rawLines = text.Split('\n');
        for (int line = 0; line < rawLines.Length; line++)
        {
            (int indent, string word) = TelcharTextTools.ReadIndentAndWord(rawLines[line]);
            if (word.Length == 0)
            {
                continue;
            }
            // A rigid-body scan ends at the first non-blank line whose indent is at or above the
            // RigidBody line, before block popping runs, so that line is classified normally.
            if (activeRigidScan is not null && indent <= activeRigidScan.Indent)
            {
                activeRigidScan = null;
            }
            // Origin, Members and Rotation/Shift/Distortion lines inside an active rigid body are
            // consumed here and skip block tracking, atom detection and lineWord, so GetMode sees
            // them with the defaults of an unknown line.
            if (activeRigidScan is not null)
            {
                if (IsWord(word, "Origin"))
                {
                    activeRigidScan.Origin = FirstStringParameter(
                        spansByLine.GetValueOrDefault(line), text);
                    continue;
                }
                if (IsWord(word, "Members"))
                {
                    activeRigidScan.MemberLabels.AddRange(
                        StringParameters(spansByLine.GetValueOrDefault(line), text));
                    continue;
                }
                if (IsWord(word, "Rotation") || IsWord(word, "Shift") || IsWord(word, "Distortion"))
                {
                    // The third field counts the non-string parameters of the vector line; a
                    // Distortion line later uses strain constraints only when this count is
                    // exactly 6.
                    activeRigidScan.Vectors.Add((line, word,
                        spansByLine.GetValueOrDefault(line)?.Count(
                            s => s.Type != NodeType.String) ?? 0));
                    continue;
                }
            }
            // Leave every block whose indent is not below the current line.
            while (blockStack.Count > 0 && blockStack.Peek().indent >= indent)
            {
                blockStack.Pop();
            }
            TelcharBlock block = blockStack.Count > 0 ? blockStack.Peek().block : TelcharBlock.Other;
            // The phase is the innermost Phase frame still open, or -1, so every line nested at
            // any depth under a Phase maps to that Phase line.
            int phase = NearestPhaseLine(blockStack);
            lineBlock[line] = block;
            lineWord[line] = word;
            lineToPhase[line] = phase;

            // Only a RigidBody directly in a Cell block starts a scan, and it captures the Cell
            // line and space group current at this point; labels are matched later only within
            // that Cell.
            if (activeRigidScan is null && block == TelcharBlock.Cell &&
                IsWord(word, "RigidBody"))
            {
                activeRigidScan = new RigidBodyScan(indent, currentCellLine, currentSpaceGroup);
                rigidScans.Add(activeRigidScan);
            }

            if (block == TelcharBlock.Experimental)
            {
                if (IsWord(word, "Zero"))
                {
                    hasZero = true;
                }
                else if (IsWord(word, "Displacement"))
                {
                    hasDisplacement = true;
                }
                else if (IsWord(word, "Polarization"))
                {
                    hasPolarization = true;
                }
                else if (IsWord(word, "MonochromatorTwoTheta") || IsWord(word, "Monochromator"))
                {
                    hasMonochromator = true;
                }
                if (TelcharConditions.IsBaselineFunction(word))
                {
                    hasBaseline = true;
                }
            }

            // A direct Site element of a Cell block: the element token, label and
            // coordinates are real parameters. Site groups nest within Cell/Site blocks.
            bool siteElement = block == TelcharBlock.Cell && IsWord(word, "Site");
            if (siteElement)
            {
                siteLines.Add(line);
                siteAtoms[line] = new List<string>();
            }
            // Immediate Site children name every atom of that element.
            if (block == TelcharBlock.Site && Pelrenia.Basic.Atoms.CheckAtomNameFormat(word) &&
                !IsRegisteredCellMember(word))
            {
                // The top of the stack is the Site frame here, because block is Site only when
                // that frame is innermost.
                siteAtoms[blockStack.Peek().lineIndex].Add(word);
            }

            // Void interval: opens on a void symbol in a Cell block and closes when the
            // next non-blank line is back at or above the opening indent.
            if (voidIndent >= 0 && indent <= voidIndent)
            {
                voidIndent = -1;
            }
            // While a void interval is open, every nested line is void regardless of its word,
            // including atom-like lines.
            if (voidIndent >= 0)
            {
                voidLines.Add(line);
            }
            else if (block == TelcharBlock.Cell && Pelrenia.Basic.Atoms.IsVoidSymbol(word))
            {
                voidLines.Add(line);
                voidIndent = indent;
            }

            // Atom lines: Site elements and atom-name words inside the Cell block that are
            // neither registered Cell members nor void symbols. A Uanis line below an atom
            // belongs to it; any other line at or above the atom's indent ends it.
            if (siteElement || (block == TelcharBlock.Cell && !IsRegisteredCellMember(word) &&
                Pelrenia.Basic.Atoms.CheckAtomNameFormat(word) && !Pelrenia.Basic.Atoms.IsVoidSymbol(word)))
            {
                atomLines.Add(line);
                if (phase >= 0)
                {
                    phasesWithAtom.Add(phase);
                }
                lastAtomLine = line;
                lastAtomIndent = indent;
                spaceGroupByAtomLine[line] = currentSpaceGroup;
                // A string first parameter is taken as the label; it shifts every later parameter
                // order by one, which is why occupancy, Uiso and coordinate positions move by one
                // on labelled lines.
                if (spansByLine.TryGetValue(line, out List<ParameterSpan>? atomSpans) && atomSpans.Count > 0)
                {
                    ParameterSpan first = atomSpans[0];
                    if (first.Type == NodeType.String)
                    {
                        atomHasLabel.Add(line);
                        string label = FirstStringParameter(atomSpans, text);
                        if (label.Length > 0)
                        {
                            // Labels are keyed per Cell line and upper-cased, so rigid-body member
                            // lookup is case-insensitive; on duplicate labels within a Cell the
                            // first atom line wins.
                            labelByCellAndName.TryAdd((currentCellLine,
                                label.ToUpperInvariant()), line);
                        }
                    }
                }
                // Is there a Uiso coefficient?
                int numberCount = atomSpans?.Count ?? 0;
                // Uiso sits at order 4 without a label and 5 with one, after x, y, z and
                // occupancy; presence is inferred from the span count reaching that order plus
                // one, e.g. a labelled atom needs at least 6 spans.
                int atomUisoOrder = atomHasLabel.Contains(line) ? 5 : 4;
                if (numberCount >= atomUisoOrder + 1)
                {
                    atomHasUiso.Add(line);
                }
                ParameterSpan? atomUiso = atomSpans?.FirstOrDefault(s => s.Order == atomUisoOrder);
                if (atomUiso.HasValue)
                {
                    ParameterSpan uisoSpan = atomUiso.GetValueOrDefault();
                    // A Uiso value written as UisoDebye(...), UStatic(...) or
                    // UStaticCorrelated(...) is a model object; GetMode then frees it only when
                    // the token already carries a marker.
                    if (uisoSpan.Length > 0 && UisoModelPattern.IsMatch(text.AsSpan(uisoSpan.Offset, uisoSpan.Length)))
                    {
                        atomUisoModel.Add(line);
                    }
                }
                // The first three non-string parameters are the coordinates.
                if (TryExtractAtomPosition(atomSpans, text, out var position))
                {
                    atomCoordinateByLine[line] = position;
                }
            }
            else if (IsWord(word, "Uanis") && lastAtomLine >= 0 && indent > lastAtomIndent)
            {
                uanisLinks.Add((line, lastAtomLine));
            }
            else if (lastAtomLine >= 0 && indent <= lastAtomIndent)
            {
                lastAtomLine = -1;
            }

            // A Site element or a container keyword opens a block at its own line.
            TelcharBlock opened = siteElement ? TelcharBlock.Site : ClassifyContainer(word);
            if (opened == TelcharBlock.Cell)
            {
                inCell = true;
                currentCellLine = line;
                if (phase >= 0)
                {
                    phasesWithCell.Add(phase);
                }
                // The first string parameter of the Cell line is the space group (e.g. "P m -3 m").
                currentSpaceGroup = ExtractCellSpaceGroup(
                    spansByLine.GetValueOrDefault(line), text);
            }
            // A Simulation line and every line nested below one are recorded, so GetMode blocks
            // all of them first.
            if (opened == TelcharBlock.Simulation || StackContainsSimulation(blockStack))
            {
                simulationLines.Add(line);
            }
            // Only container words push a frame; ordinary lines never become parents, so their
            // children inherit the enclosing container's block.
            if (opened != TelcharBlock.Other)
            {
                blockStack.Push((indent, opened, line));
            }
        }

        // The Uanis list belongs to the nearest atom line above it.
        var uanisOwner = new Dictionary<int, int>();
        // When several Uanis lines follow one atom, the later one overwrites the earlier, so only
        // the last Uanis line of an atom receives symmetry blocking.
        foreach ((int uanisLine, int atomLineIndex) in uanisLinks)
        {
            uanisOwner[atomLineIndex] = uanisLine;
        }
        // A Site element whose atoms are all hydrogen is a hydrogen site.
        foreach (var siteSymbols in siteAtoms)
        {
            var linenumberWords = siteSymbols.Value;
            // A Site with no recognised element children is never treated as hydrogen, since All
            // on an empty list would otherwise be true.
            if (linenumberWords.Count > 0 && linenumberWords.All(IsHydrogen))
            {
                hydrogenSites.Add(siteSymbols.Key);
            }
        }
        foreach (int atomLine in atomLines)
        {
            bool hasUanisList = uanisOwner.TryGetValue(atomLine, out int uanisLine);
            if (IsHydrogenAtom(atomLine))
            {
                // The whole Uanis list of a hydrogen atom stays fixed.
                if (hasUanisList)
                {
                    // The six components are the anisotropic tensor entries, indexed 0 to 5 as
                    // Uanis parameter orders.
                    for (int component = 0; component < 6; component++)
                    {
                        blockedUanisComponents.Add((uanisLine, component));
                    }
                }
                continue;
            }
            SiteSymmetry? site = null;
            if (atomCoordinateByLine.TryGetValue(atomLine, out var siteCoordinates))
            {
                TryComputeSiteSymmetry(
                    spaceGroupByAtomLine.GetValueOrDefault(atomLine, string.Empty),
                    siteCoordinates,
                    out site);
            }
            if (site is not null)
            {
                // Site symmetry reports free coordinates as 0 to 2; a label shifts them to
                // parameter orders 1 to 3.
                int coordinateOffset = atomHasLabel.Contains(atomLine) ? 1 : 0;
                foreach (int freeCoordinate in site.FreeCoordinates)
                {
                    freePositionCoords.Add((atomLine, coordinateOffset + freeCoordinate));
                }
                if (hasUanisList)
                {
                    for (int component = 0; component < 6; component++)
                    {
                        if (!site.AdpConstraints.IsFreeComponent(component))
                        {
                            blockedUanisComponents.Add((uanisLine, component));
                        }
                    }
                }
                // With a known site symmetry, only symmetry constraints block Uanis components;
                // the zero-literal rule below applies only when symmetry is unknown, e.g. no space
                // group or unreadable coordinates.
                continue;
            }
            // Without a known site symmetry, zero Uanis components stay fixed.
            if (hasUanisList && spansByLine.TryGetValue(uanisLine, out List<ParameterSpan>? uanisSpans))
            {
                foreach (ParameterSpan span in uanisSpans)
                {
                    // Only plain numeric zero literals count; a marked or linked zero such as @0
                    // fails this parse and stays unblocked.
                    if (span.Type == NodeType.Numeric && IsZeroLiteral(text, span))
                    {
                        blockedUanisComponents.Add((uanisLine, span.Order));
                    }
                }
            }
        }

        foreach (var scan in rigidScans)
        {
            foreach (string member in scan.MemberLabels)
            {
                // Member labels with no matching atom in the same Cell are ignored; matched atoms
                // keep their positions fixed.
                if (labelByCellAndName.TryGetValue(
                    (scan.CellLine, member.ToUpperInvariant()), out int atomLineIndex))
                {
                    rigidPositionAtoms.Add(atomLineIndex);
                }
            }
            // Without a resolvable Origin label, no vector components are blocked for this rigid
            // body, although members already found still have fixed positions.
            if (!labelByCellAndName.TryGetValue(
                (scan.CellLine, scan.Origin.ToUpperInvariant()), out int originLine))
            {
                continue;
            }
            rigidPositionAtoms.Add(originLine);
            if (!atomCoordinateByLine.TryGetValue(originLine, out var originPosition) ||
                !TryComputeRigidBodyConstraints(scan.SpaceGroup, originPosition,
                    out var constraints))
            {
                continue;
            }
            // Rotation and Shift always use their constraints; any other vector, here Distortion,
            // uses strain constraints only with exactly 6 numbers, otherwise no component is
            // blocked.
            foreach (var (banksline, vectorKind, bank) in scan.Vectors)
            {
                RigidBodyConstraint? constraint = IsWord(vectorKind, "Rotation") ? constraints.Rotation
                    : IsWord(vectorKind, "Shift") ? constraints.Shift
                    : bank == 6 ? constraints.Strain
                    : null;
                if (constraint is null)
                {
                    continue;
                }
                for (int component = 0; component < constraint.Free.Length; component++)
                {
                    if (!constraint.Free[component])
                    {
                        blockedRigidComponents.Add((banksline, component));
                    }
                }
            }
        }

        HasCell = inCell;
        HasZeroInExperimental = hasZero;
        HasDisplacementInExperimental = hasDisplacement;
        HasBaselineFunctionInExperimental = hasBaseline;
        HasPolarizationInExperimental = hasPolarization;
        HasMonochromatorInExperimental = hasMonochromator;

        int maxRadiationLine = -1;
        double maxRadiationIntensity = double.NegativeInfinity;

        // On equal weights the first line enumerated keeps the maximum, because the comparison is
        // strict; with no parsed Radiation weight the line stays -1 and no Radiation line is
        // singled out.
        foreach ((int line, string word) in lineWord)
        {
            if (IsWord(word, "Radiation") &&
                lineBlock.GetValueOrDefault(line, TelcharBlock.Other) == TelcharBlock.Experimental &&
                valueByOffset.TryGetValue(line, out double weight))
            {
                if (weight > maxRadiationIntensity)
                {
                    maxRadiationIntensity = weight;
                    maxRadiationLine = line;
                }
            }
        }

        radiationMaxIntensityLine = maxRadiationLine;
    }

    /// <summary>
    /// Refinement mode of the token at <paramref name="indexInLine"/> of line
    /// <paramref name="line"/>. Lines inside the Simulation block are always blocked.
    /// </summary>
    /// <param name="marker">Marker currently carried by the token. Some parameters are
    /// free only while the token carries a marker.</param>
    public RefineMode GetMode(int line, int indexInLine, char marker = ' ')
    {
        string word = lineWord.GetValueOrDefault(line, string.Empty);
        int count = lineNumberCount.GetValueOrDefault(line, 0);
        TelcharBlock block = lineBlock.GetValueOrDefault(line, TelcharBlock.Other);

        // The order of checks matters: Simulation, void and the Scale-only mode win over every
        // later rule, and the shared blocked-rule table runs before any per-line set.
        if (simulationLines.Contains(line))
        {
            return RefineMode.Blocked;
        }
        // Void-symbol tokens are not float parameters.
        if (voidLines.Contains(line))
        {
            return RefineMode.Blocked;
        }
        if (profileFitOnlyScale)
        {
            return IsWord(word, "Scale") ? RefineMode.Free : RefineMode.Blocked;
        }
        // TelcharConditions holds the grammar-wide blocking rules; a Blocked result there cannot
        // be overridden by any rule below.
        var ctx = new ParameterContext(word, indexInLine, count);
        if (TelcharConditions.IsRefinementBlocked(in ctx))
        {
            return RefineMode.Blocked;
        }
        if (blockedUanisComponents.Contains((line, indexInLine)))
        {
            return RefineMode.Blocked;
        }
        if (blockedRigidComponents.Contains((line, indexInLine)))
        {
            return RefineMode.Blocked;
        }
        // Z parameters are never free.
        if (IsWord(word, "Z"))
        {
            return RefineMode.Blocked;
        }
        // Inside a Site block only Uanis parameters may be free.
        if (block == TelcharBlock.Site && !IsWord(word, "Uanis"))
        {
            return RefineMode.Blocked;
        }
        if (atomLines.Contains(line))
        {
            // Hydrogen atoms are never refined.
            if (IsHydrogenAtom(line))
            {
                return RefineMode.Blocked;
            }
            int uisoOrder = atomHasLabel.Contains(line) ? 5 : 4;
            // A model-valued Uiso is free only while the token already carries a marker, so this
            // check must come before the plain Uiso rule.
            if (indexInLine == uisoOrder && atomUisoModel.Contains(line))
            {
                return (refineU && marker != ' ') ? RefineMode.Free : RefineMode.Blocked;
            }
            // Uiso is refined only when refineU is enabled.
            if (indexInLine == uisoOrder)
            {
                return refineU ? RefineMode.Free : RefineMode.Blocked;
            }
            // A coordinate is free only when positions are enabled, the atom is neither a
            // rigid-body member nor its origin, and site symmetry listed this order as free;
            // occupancy and anything without symmetry data stay blocked.
            return refineAtomPositions && !rigidPositionAtoms.Contains(line) &&
                freePositionCoords.Contains((line, indexInLine))
                ? RefineMode.Free : RefineMode.Blocked;
        }

        if (IsWord(word, "Cell"))
        {
            // Cell parameters of a standard lattice stay fixed; otherwise every Cell token,
            // including the space-group string position, falls through as free.
            return isLatticeStandard ? RefineMode.Blocked : RefineMode.Free;
        }
        // Scale is free only for a phase with a Cell and an atom.
        if (IsWord(word, "Scale"))
        {
            int phase = lineToPhase.GetValueOrDefault(line, -1);
            return phase >= 0 && phasesWithCell.Contains(phase) && phasesWithAtom.Contains(phase)
                ? RefineMode.Free
                : RefineMode.Blocked;
        }
        if (block == TelcharBlock.Experimental)
        {
            return InstrumentMode(word, indexInLine, line, marker);
        }
        // Parameters outside atoms, Cell, Scale and Experimental that survive the earlier checks
        // are free by default.
        return RefineMode.Free;
    }

    // Refinement mode of an Experimental-block parameter.
    /// <param name="marker">Incoming marker of the token; see <see cref="GetMode"/>.</param>
    private RefineMode InstrumentMode(string word, int indexInLine, int line, char marker)
    {
        // Monochromator parameters are free only while the token carries a marker.
        if (IsWord(word, "MonochromatorTwoTheta") || IsWord(word, "Monochromator"))
        {
            return marker != ' ' ? RefineMode.Free : RefineMode.Blocked;
        }
        // Temperature and USystematic, like the monochromator, can only keep an existing marker;
        // they never become free from a blank token.
        if (IsWord(word, "Temperature") || IsWord(word, "USystematic"))
        {
            return marker != ' ' ? RefineMode.Free : RefineMode.Blocked;
        }
        // Profile-fit mode: the diffractometer geometry (Zero/Displacement/Polarization) stays fixed.
        if (IsProfileFit && (IsWord(word, "Zero") || IsWord(word, "Displacement") || IsWord(word, "Polarization")))
        {
            return RefineMode.Blocked;
        }

        // Displacement is free in structure refinement even when instrument refinement is off,
        // because this check runs before the refineInstrumentParameters test.
        if (IsWord(word, "Displacement"))
        {
            return RefineMode.Free;
        }
        // Every baseline function named in TelcharConditions is free.
        if (TelcharConditions.IsBaselineFunction(word))
        {
            return RefineMode.Free;
        }
        if (profileInExperimental && TelcharConditions.IsProfileFunction(word))
        {
            return RefineMode.Free;
        }
        if (!refineInstrumentParameters)
        {
            return RefineMode.Blocked; // all other instrument parameters fixed
        }
        // The Radiation keyword token and the strongest Radiation line stay fixed.
        if (IsWord(word, "Radiation"))
        {
            if (indexInLine == 0)
            {
                return RefineMode.Blocked;
            }
            // The strongest Radiation line keeps its weight fixed as the reference, so the other
            // lines' weights refine relative to it; index 0 is the keyword token itself.
            return line == radiationMaxIntensityLine ? RefineMode.Blocked : RefineMode.Free;
        }
        return RefineMode.Free;
    }

    private static TelcharBlock ClassifyContainer(string word)
    {
        if (IsWord(word, "Simulation") || IsWord(word, "DataSimulation"))
        {
            return TelcharBlock.Simulation;
        }

        if (IsWord(word, "Experimental"))
        {
            return TelcharBlock.Experimental;
        }

        if (IsWord(word, "Phase"))
        {
            return TelcharBlock.Phase;
        }

        if (IsWord(word, "Cell"))
        {
            return TelcharBlock.Cell;
        }

        return TelcharBlock.Other;
    }

    private static int NearestPhaseLine(Stack<(int indent, TelcharBlock block, int lineIndex)> stack)
    {
        // Stack enumeration runs from top to bottom, so this returns the innermost open Phase.
        foreach (var frame in stack)
        {
            if (frame.block == TelcharBlock.Phase)
            {
                return frame.lineIndex;
            }
        }

        return -1;
    }

    private static bool StackContainsSimulation(Stack<(int indent, TelcharBlock block, int lineIndex)> stack)
    {
        foreach (var frame in stack)
        {
            if (frame.block == TelcharBlock.Simulation)
            {
                return true;
            }
        }

        return false;
    }

    // An atom name whose leading element letters are H or D.
    private static bool IsHydrogen(string word)
    {
        int i = 0;
        // Only the leading run of letters is compared, so H1 and D2 are hydrogen while Ho or He
        // are not.
        while (i < word.Length && char.IsLetter(word[i]))
        {
            i++;
        }
        var element = word.AsSpan(0, i);
        return element.Equals("H".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
               element.Equals("D".AsSpan(), StringComparison.OrdinalIgnoreCase);
    }

    private bool IsHydrogenAtom(int line)
    {
        // A Site line is hydrogen only when all its child elements are hydrogen; its own word is
        // Site and cannot be tested directly.
        return siteLines.Contains(line)
            ? hydrogenSites.Contains(line)
            : IsHydrogen(lineWord.GetValueOrDefault(line, string.Empty));
    }

    private static bool IsWord(string word, string keyword)
    {
        return word.Equals(keyword, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when the word names a class registered in ClassList with a Cell-block
    /// container as parent; such a word is a Cell member, not an atom.
    /// </summary>
    private static bool IsRegisteredCellMember(string word)
    {
        return Pelrenia.Basic.ClassList.GetClassInfos(word).Any(info =>
            info.Parents.Any(p => CellBlockContainers.Contains(p, StringComparer.OrdinalIgnoreCase)));
    }

    // A leading @ or ! mark and a trailing {...} link are not part of the value.
    private static bool TryParseTokenValue(string text, NumberToken token, out double value)
    {
        value = 0;
        // End is inclusive, so the span length is End - Offset + 1; offsets outside the text give
        // false rather than throwing.
        if (token.Offset < 0 || token.End >= text.Length || token.End < token.Offset)
        {
            return false;
        }
        ReadOnlySpan<char> span = text.AsSpan(token.Offset, token.End - token.Offset + 1);
        if (span.Length > 0 && (span[0] == '@' || span[0] == '!'))
        {
            span = span.Slice(1);
        }
        int link = span.IndexOf('{');
        if (link >= 0)
        {
            span = span.Slice(0, link);
        }
        return double.TryParse(span, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    // The first three non-string parameters of an atom line as fractional coordinates.
    private static bool TryExtractAtomPosition(List<ParameterSpan>? spans, string text,
        out (double x, double y, double z) position)
    {
        position = default;
        if (spans is null) return false;
        Span<double> coordinates = stackalloc double[3];
        int count = 0;
        foreach (var span in spans)
        {
            if (span.Type == NodeType.String)
            {
                continue;
            }
            if (span.Offset < 0 || span.Length <= 0 || span.Offset + span.Length > text.Length)
            {
                return false;
            }
            if (!TryEvalCoord(text.Substring(span.Offset, span.Length), out double coordinate))
            {
                return false;
            }
            coordinates[count++] = coordinate;
            if (count == 3)
            {
                position = (coordinates[0], coordinates[1], coordinates[2]);
                return true;
            }
        }
        return false;
    }

    private static string ExtractCellSpaceGroup(
        List<ParameterSpan>? spans, string text)
    {
        return FirstStringParameter(spans, text);
    }

    /// <summary>
    /// Rigid-body constraints of the origin position under its site stabilizer in the
    /// space group, expressed in the Cartesian basis of a representative cell.
    /// Returns false when the space group cannot be read.
    /// </summary>
    private static bool TryComputeRigidBodyConstraints(string spaceGroup,
        (double x, double y, double z) originPos,
        out RigidBodyConstraints? constraints)
    {
        constraints = null;
        // Any failure in symbol parsing or constraint building is reported as false, so that rigid
        // body simply blocks no vector components.
        if (string.IsNullOrWhiteSpace(spaceGroup)) return false;
        try
        {
            SpaceGroupOperations? symmetry = SpaceGroupOperations.FromSymbol(spaceGroup);
            if (symmetry is null) return false;
            SpaceGroupInfo info = symmetry.SpaceGroup;
            string latticeName = info.Lattice.ToString();
            double[,] basis = MicrostructureCrystalFrame.CartesianBasis(
                RepresentativeLattice(latticeName, SGMethods.AxisChoice(symmetry.SpaceGroup)),
                latticeName);
            IReadOnlyList<SymmetryOperation> stabilizer = RigidBodySymmetry.Stabilizer(
                symmetry, [originPos.x, originPos.y, originPos.z]);
            constraints = RigidBodySymmetry.Constraints(basis, stabilizer);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// One concrete cell for the given lattice system.
    /// </summary>
    private static double[] RepresentativeLattice(string latticeName, byte axisChoice)
    {
        return latticeName switch
        {
            "Cubic" => [5, 5, 5, 90, 90, 90],
            "Tetragonal" => [5, 5, 7, 90, 90, 90],
            "Hexagonal" => [5, 5, 7, 90, 90, 120],
            "Rhombohedral" => [5, 5, 5, 80, 80, 80],
            "Orthorhombic" => [5, 6, 7, 90, 90, 90],
            "Monoclinic" => axisChoice == 1 ? [5, 6, 7, 90, 90, 100]
                : axisChoice == 2 ? [5, 6, 7, 100, 90, 90] : [5, 6, 7, 90, 100, 90],
            _ => [5, 6, 7, 80, 85, 95]            // Triclinic
        };
    }

    /// <summary>
    /// String parameters of a line, trimmed of surrounding quotes.
    /// </summary>
    private static IEnumerable<string> StringParameters(List<ParameterSpan>? spans, string text)
    {
        if (spans is null) yield break;
        foreach (var span in spans)
        {
            if (span.Type == NodeType.String && span.Offset >= 0
                && span.Length > 0 && span.Offset + span.Length <= text.Length)
            {
                yield return text.Substring(span.Offset, span.Length).Trim()
                    .Trim('"');
            }
        }
    }

    private static string FirstStringParameter(List<ParameterSpan>? spans, string text)
    {
        if (spans is null) return string.Empty;
        foreach (var span in spans)
        {
            if (span.Type == NodeType.String && span.Offset >= 0
                && span.Length > 0 && span.Offset + span.Length <= text.Length)
            {
                return text.Substring(span.Offset, span.Length).Trim()
                    .Trim('"');
            }
        }
        return string.Empty;
    }

    private static bool TryEvalCoord(string token, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(token)) return false;
        string expr = token.Trim();
        if (expr.Length > 0 && (expr[0] == '@' || expr[0] == '!')) expr = expr.Substring(1);
        int link = expr.IndexOf('{');
        if (link >= 0) expr = expr.Substring(0, link);
        expr = expr.Trim();
        // One surrounding pair of parentheses is removed and a single slash is read as a fraction,
        // e.g. "(1/3)" gives 0.3333; a zero denominator fails.
        if (expr.Length >= 2 && expr[0] == '(' && expr[expr.Length - 1] == ')')
        {
            expr = expr.Substring(1, expr.Length - 1 - 1).Trim();
        }
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        var ns = System.Globalization.NumberStyles.Float;
        int slash = expr.IndexOf('/');
        if (slash >= 0)
        {
            return double.TryParse(expr.Substring(0, slash).Trim(), ns, inv, out double n)
                && double.TryParse(expr.Substring(slash + 1).Trim(), ns, inv, out double d)
                && d != 0 && AssignValue(out value, n / d);
        }
        return double.TryParse(expr, ns, inv, out value);
    }

    private static bool IsZeroLiteral(string text, ParameterSpan span)
    {
        if (span.Offset < 0 || span.Length <= 0 || span.Offset + span.Length > text.Length)
            return false;
        return double.TryParse(text.AsSpan(span.Offset, span.Length),
                               System.Globalization.NumberStyles.Float,
                               System.Globalization.CultureInfo.InvariantCulture, out double v) && v == 0;
    }

    private static bool TryComputeSiteSymmetry(
        string spaceGroup,
        (double x, double y, double z) pos,
        out SiteSymmetry? site)
    {
        site = null;
        if (string.IsNullOrWhiteSpace(spaceGroup))
        {
            return false;
        }

        try
        {
            var sgOps = Pelrenia.Crystallography.SpaceGroupOperations.FromSymbol(spaceGroup);
            if (sgOps is null)
            {
                return false;
            }
            site = sgOps.GetSiteSymmetry(pos.x, pos.y, pos.z);
            return site is not null;
        }
        catch
        {
            return false;
        }
    }

    private static readonly Regex UisoModelPattern = new(
        @"\b(UisoDebye|UStatic|UStaticCorrelated)\s*\(",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // Parent classes that make a registered class a Cell-block member.
    private static readonly string[] CellBlockContainers =
    [
        "Cell", "AtomSymbol", "ReflectionHKL", "Site", "RigidBody"
    ];

    /// <summary>
    /// Lets a value be assigned inside a boolean &amp;&amp; chain, as in the fraction parse of
    /// TryEvalCoord.
    /// </summary>
    internal static bool AssignValue(out double v, double x) { v = x; return true; }

    private sealed class RigidBodyScan
    {
        public RigidBodyScan(int indent, int cellLine, string spaceGroup)
        {
            Indent = indent;
            CellLine = cellLine;
            SpaceGroup = spaceGroup;
            Origin = string.Empty;
            MemberLabels = new List<string>();
            Vectors = new List<(int line, string kind, int bank)>();
        }

        public int Indent { get; }

        public int CellLine { get; }

        public string SpaceGroup { get; }

        public string Origin { get; set; }

        public List<string> MemberLabels { get; }

        public List<(int line, string kind, int bank)> Vectors { get; }
    }
}
