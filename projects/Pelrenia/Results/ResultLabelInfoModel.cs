namespace Pelrenia.Results;

/// <summary>
/// How a result identifier is shown: the identifier as the engine writes it, the name to show
/// instead (empty to make one from the identifier), its unit and a description.
/// </summary>
public sealed record ResultLabelInfoModel(string Identifier, string NewIdentifier, string Unit = "", string Description = "");
