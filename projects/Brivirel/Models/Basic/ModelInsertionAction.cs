namespace Brivirel.Models.Basic;

/// <summary>
/// What happens to the model produced by a "Use In Model" insertion.
/// </summary>
public enum ModelInsertionAction
{
    /// <summary>
    /// The result of the insertion is chosen separately from what part is inserted.
    /// </summary>
    UseInModel,

    AddPhaseToModel,

    ApplyToModel
}
