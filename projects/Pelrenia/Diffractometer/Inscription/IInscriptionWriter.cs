/*
 * Contract for turning an FPA export, alone or with analytic profile values, into object field
 * lists or into text.
 */
using Pelrenia.Objects;

namespace Pelrenia.Diffractometer.Inscription;

public interface IInscriptionWriter
{
    List<ObjectFields> BuildObjects(FpaExport export);

    string Write(FpaExport export);

    List<ObjectFields> BuildAnalyticObjects(FpaExport instrument, AnalyticProfileValues values);

    string WriteAnalytic(FpaExport instrument, AnalyticProfileValues values);
}
