using System.Collections.Generic;

namespace Pelrenia.Diffractometer.Inscription;

/// <summary>Pelrenia text and geometry from a reference instrument simulation.</summary>
public sealed record ReferenceSimulation(string Text, double StepDeg,
    IReadOnlyList<double> Positions, double FwhmMinDeg, double FwhmMaxDeg,
    bool HasEmissionWidth, IReadOnlyList<string> Warnings);
