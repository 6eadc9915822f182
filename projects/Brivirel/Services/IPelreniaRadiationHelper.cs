/*
 * Declares queries over text at a caret or line offset: radiation block details, a wavelength
 * lookup, line indentation and a parent-line search.
 */
using Pelrenia.Basic;

namespace Brivirel.Services;

public interface IPelreniaRadiationHelper
{
    void GetRadiationBlockInfo(string text, int caretOffset, out int radiationIndex,
        out RadiationList.AnodeTube? lastAnode);

    bool TryGetDominantRadiationWavelength(string text, int caretOffset, out double lambda);

    int GetLineIndent(string text, int lineOffset);

    int FindParentLine(string text, int currentLineStart, int currentIndent);
}
