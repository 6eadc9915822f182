using System;
using System.Collections.Generic;
using System.Globalization;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// The instrument/experiment portion of a generated MatchEditor block, as ordinary command
/// lines — radiation, incident optics, geometry and the base profile and background.
/// </summary>
public static class InstrumentExperimentalLines
{
    /// <summary>Upper limit for the grazing incidence angle.</summary>
    public const double MaxIncidentAngle = 89.9;

    /// <summary>
    /// Shared by both polarization branches so the two synchrotron lines stay identical.
    /// </summary>
    public const string SynchrotronPolarizationLine = "Polarization 0.999 // synchrotron radiation";

    /// <summary>
    /// <paramref name="profileLine"/> and <paramref name="backgroundLine"/> are the base
    /// profile and background lines, used verbatim when present; otherwise fall back to a
    /// plain psVoigt and a flat <c>Chebyshev floor</c>.
    /// </summary>
    public static List<string> Build(InstrumentSnapshot s, string profileLine, string backgroundLine, double floor)
    {
        var lines = new List<string>
        {
            "Radiation " + Num(s.Lambda1) + " 1 // Kalpha1",
        };
        // Kα 2 line carries Tau as its relative weight against Kα 1's fixed weight of 1.
        if (!s.IsMonochromatic)
            lines.Add($"Radiation {Num(s.Lambda2)} {Num(s.Tau)} // Kalpha2");

        // With an analyzer crystal the MonochromatorTwoTheta line is written between the
        // Radiation and Polarization lines.
        if (s.MonochromatorTwoTheta is { } monoTT)
        {
            // With an analyzer present, non-synchrotron sources get no Polarization line at all,
            // unlike the branch below.
            lines.Add($"MonochromatorTwoTheta {Num(monoTT)} // {s.MonochromatorLabel} analyzer");
            if (s.Synchrotron)
                lines.Add(SynchrotronPolarizationLine);
        }
        else
        {
            lines.Add(s.Synchrotron ? SynchrotronPolarizationLine : "Polarization 0 // to apply the Lorentz factor");
        }

        if (s.VariableIncidentSlit)
            lines.Add("VariableSlit True");

        // GetValueOrDefault treats a null geometry as the enum's default value, so IncidentAngle
        // is written only for an explicit Gixd match.
        if (s.Geometry.GetValueOrDefault() == DiffractionGeometry.Gixd)
            lines.Add("IncidentAngle " + Num(System.Math.Min(s.IncidentAngle, MaxIncidentAngle)) + " // fixed grazing-incidence angle");

        // Capillary and thin film are exclusive; any other sample shape adds no geometry line.
        if (s.Sample.GetValueOrDefault() == DiffractionSample.Capillary)
            lines.Add("Capillary 1 " + Num(s.CapillaryRadius) + " 0 0 // relativeMu, capRadius (mm), displL, displV — adjust");
        else if (s.Sample.GetValueOrDefault() == DiffractionSample.ThinFilm)
            lines.Add("SpecimenThickness " + Num(s.FilmThickness) + " // effective film thickness (mm)");

        // Profile and background always come last, after every instrument line.
        lines.Add(string.IsNullOrWhiteSpace(profileLine) ? "psVoigt 0.0001 0 0.02 0 0.5 0 0" : profileLine.Trim());
        // Without a base background the flat floor becomes a single-term Chebyshev, e.g. floor 12
        // gives "Chebyshev 12.0".
        lines.Add(string.IsNullOrWhiteSpace(backgroundLine) ? "Chebyshev " + Num(floor) : backgroundLine.Trim());
        return lines;
    }

    /// <summary>Invariant, period-formatted number for MatchEditor command lines.</summary>
    public static string Num(double value) => value.ToString("0.0######", CultureInfo.InvariantCulture);
}
