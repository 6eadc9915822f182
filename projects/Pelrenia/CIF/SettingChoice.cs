namespace Pelrenia.CIF;

/// <summary>A setting offered for choice: the setting and the text that shows it.</summary>
public sealed record SettingChoice(SettingOption Option, string Display);
