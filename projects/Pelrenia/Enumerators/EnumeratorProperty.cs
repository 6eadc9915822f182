namespace Pelrenia.Enumerators;

/// <summary>The words an enumerator property of a Pelrenia object takes.</summary>
public enum EnumeratorProperty
{
    // Calculation Mode
    marquardt,
    damping,
    none,
    lm_BFGS,
    lm_SR1,

    // Calculation CollinearityAnalysis
    off,
    reactive,
    preventive
}
