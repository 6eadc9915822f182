using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library
{
    /// <summary>One entry of a New Work combo: display label + the backing <see cref="WorkInfoBase"/> (null =
    /// synthetic “create new” choice).</summary>
    public sealed record NewWorkChoice(string Label, WorkInfoBase? Entry)
    {
        /// <summary>True for the synthetic “new project / experiment” choice.</summary>
        public bool IsNew => Entry is null;
    }
}
