namespace Brivirel.Models.Basic;

/// <summary>
/// The result of planning a model insertion against the live text: whether it
/// succeeded, the new text, the edit span to splice and a summary.
/// </summary>
public sealed record ModelInsertionPlan
{
    /// <summary>
    /// False when planning failed; Reason then holds the failure message.
    /// </summary>
    public bool Ok { get; }
    public string Reason { get; }

    /// <summary>
    /// On failure this is the unchanged inscription passed to Fail.
    /// </summary>
    public string NewText { get; }

    /// <summary>
    /// Start, Length and Replacement describe the splice into the old text, in the shape
    /// ModelEditSpan.Compute returns.
    /// </summary>
    public int Start { get; }
    public int Length { get; }
    public string Replacement { get; }

    /// <summary>
    /// The line the new text lands on.
    /// </summary>
    public int InsertedLine { get; }

    /// <summary>
    /// Set by the caller building the plan; Fail always leaves it false.
    /// </summary>
    public bool NoChange { get; }
    public string Summary { get; }

    /// <summary>
    /// The text this plan removes from the old model, when known; otherwise <c>null</c>.
    /// </summary>
    public string? RemovedText { get; init; }

    /// <summary>
    /// A failed plan keeps the old text, an empty zero-length span, and repeats the reason as its
    /// summary.
    /// </summary>
    public static ModelInsertionPlan Fail(string inscription, string reason) =>
        new(false, reason, inscription, 0, 0, string.Empty, 0, false, reason);

    /// <summary>
    /// Parameter names match the property names so callers can use named arguments that read like
    /// the record's fields.
    /// </summary>
    public ModelInsertionPlan(
        bool Ok,
        string Reason,
        string NewText,
        int Start,
        int Length,
        string Replacement,
        int InsertedLine,
        bool NoChange,
        string Summary,
        string? RemovedText = null)
    {
        this.Ok = Ok;
        this.Reason = Reason;
        this.NewText = NewText;
        this.Start = Start;
        this.Length = Length;
        this.Replacement = Replacement;
        this.InsertedLine = InsertedLine;
        this.NoChange = NoChange;
        this.Summary = Summary;
        this.RemovedText = RemovedText;
    }
}
