using System.Collections.Generic;

namespace Pelrenia.Workspace;

/// <summary>Where a work's STUDY folder lies, if it has one at all (workspace spec §10.2).</summary>
public interface IStudyLocator
{
    /// <summary>
    /// A work's <c>…_STUDY</c> outside it (C-1), falling back to an inline <c>STUDY</c> folder for
    /// works written before F99 (C-2) -- but only when there is no run for STUDY to belong to,
    /// so the code above faces the same constraint under either layout (C-3). Never null; the folder
    /// may not exist and it is the guidance builder's job to say so (decision D7). This is the one
    /// place that knows which layout a given work is in.
    /// </summary>
    string StudyFolderFor(string workFolder);

    /// <summary>
    /// Whether <paramref name="path"/> is a work's folder for STUDY, under either layout. Used to
    /// refuse renaming it, which would lose what it records (D9).
    /// </summary>
    bool IsStudyFolder(string path);
}

/// <summary>
/// A <c>measurement_temperature</c> recorded for this measurement, in Kelvin.
/// </summary>
/// <remarks>
/// The produced key may be what the study chose to set ("220K", "0.1bar", "0.15e-3psi") or what
/// the labelled axes say (the same "0.15e-3psi"), so comparison must be of the values rather
/// than of their forms. Only equal keys and their average matter, not where the sequence stands:
/// there is no enforced sequence, so "below limit" or "first fluctuation event" can decide
/// a work that way. Decisions are about Kelvin. There are no defaults and no Celsius, so
/// the user knows exactly what was set when the measurement was made.
/// </remarks>
public interface IMeasurementTemperatureStore
{
    /// <summary>
    /// Keys are run labels and values are Kelvin; compare by value, since one temperature can be
    /// written in more than one form.
    /// </summary>
    IReadOnlyDictionary<string, double> Read(string workFolder);

    /// <summary>
    /// Records what a run was actually made at, replacing only that run's entry. The others are
    /// not touched.
    /// </summary>
    /// <remarks>
    /// Comparison between candidates is exact match after trimming.
    /// </remarks>
    void Write(string workFolder, string experimentalLabel, double? kelvin);
}
