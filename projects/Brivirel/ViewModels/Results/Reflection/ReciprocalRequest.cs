/*
 * Immutable positional record grouping a results cell with three integers and two doubles,
 * compared by value across all six.
 */
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results.Reflection;

public sealed record ReciprocalRequest(
    ResultsCell Cell,
    int H,
    int K,
    int L,
    double Lambda,
    double TwoTheta);
