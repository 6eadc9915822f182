/*
 * Contract for turning an FPA export into object field lists, optionally for one placement, or
 * into text.
 */
using Pelrenia.Objects;

namespace Pelrenia.Diffractometer.Inscription;

public interface IFpaInscriptionWriter
{
    List<ObjectFields> BuildObjects(FpaExport export);

    List<ObjectFields> BuildObjects(FpaExport export, FpaPlacement placement);

    string Write(FpaExport export);
}
