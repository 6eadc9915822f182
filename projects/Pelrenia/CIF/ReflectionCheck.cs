namespace Pelrenia.CIF;

/// <summary>
/// One reflection checked against a space group's conditions of
/// extinction: its Miller indices, its status and the conditions it violates.
/// </summary>
public sealed record ReflectionCheck(
    int H,
    int K,
    int L,
    ReflectionStatus Status,
    IReadOnlyList<ReflectionConditionReport> GeneralViolations,
    IReadOnlyList<SiteConditionViolation> SpecialViolations)
{
    /// <summary>
    /// A readable account of the status and of the violated conditions.
    /// </summary>
    public string Reason => Status switch
    {
        ReflectionStatus.AbsentGeneral =>
            "absent by " + string.Join("; ", GeneralViolations
                .Select(c => c.Origins.Count > 0
                    ? $"{c.Text} ({string.Join(", ", c.Origins)})"
                    : c.Text)),

        ReflectionStatus.AbsentSpecial =>
            "absent by the special conditions of " + string.Join("; ", SpecialViolations
                .GroupBy(v => (v.Label, v.Letter))
                .Select(g => $"{g.Key.Label} ({g.Key.Letter}): {g.First().Condition.Text}")),

        ReflectionStatus.Weak =>
            "allowed by symmetry, |F|² near zero",

        _ => "allowed",
    };
}
