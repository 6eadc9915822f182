namespace Pelrenia.Objects;

/// <summary>
/// Converting extensions on <see cref="ExecutionMode"/>.
/// </summary>
public static class ExecutionModeExtensions
{
    /// <summary>Converts the one-character flag into the mode.</summary>
    public static ExecutionMode ToExecutionMode(this char mode) => mode switch
    {
        'I' => ExecutionMode.Interpret,
        'S' => ExecutionMode.Step,
        'W' => ExecutionMode.Walk,
        'M' => ExecutionMode.Marathon,
        'D' => ExecutionMode.Derivatives,
        'r' => ExecutionMode.Reset,
        '0' => ExecutionMode.Results,
        '1' => ExecutionMode.PhasesData,
        '2' => ExecutionMode.BackgroundsData,
        '3' => ExecutionMode.ReflectionsData,
        '4' => ExecutionMode.WhiteData,
        _ => ExecutionMode.Unknown
    };

    /// <summary>Converts the mode into its one-character flag.</summary>
    public static char ToChar(this ExecutionMode mode) => mode switch
    {
        ExecutionMode.Interpret => 'I',
        ExecutionMode.Step => 'S',
        ExecutionMode.Walk => 'W',
        ExecutionMode.Marathon => 'M',
        ExecutionMode.Derivatives => 'D',
        ExecutionMode.Reset => 'r',
        ExecutionMode.Results => '0',
        ExecutionMode.PhasesData => '1',
        ExecutionMode.BackgroundsData => '2',
        ExecutionMode.ReflectionsData => '3',
        ExecutionMode.WhiteData => '4',
        _ => '\0'
    };
}
