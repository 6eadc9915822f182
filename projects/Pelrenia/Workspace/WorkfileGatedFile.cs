namespace Pelrenia.Workspace;

/// <summary>The exact inscription path refused because an authorized Run holds its writer gate.</summary>
public sealed class WorkfileBusyException(string inscriptionPath) : IOException($"The Workfile is busy: {inscriptionPath}")
{
    public string InscriptionPath { get; } = inscriptionPath;
}

/// <summary>
/// Holds the Work's writer gate only while assembling and replacing its generated Inscription.
/// External inscription sources and every non-Inscription file are unchanged.
/// </summary>
public sealed class WorkfileGatedFile : IPropertiesFile
{
    private readonly IPropertiesFile inner;
    private readonly IWorkfileWriteGate gate;
    private readonly TimeSpan timeout;

    public WorkfileGatedFile(IPropertiesFile inner, IWorkfileWriteGate gate, TimeSpan? timeout = null)
    {
        this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        this.gate = gate ?? throw new ArgumentNullException(nameof(gate));
        // With no timeout given, the wait defaults to two seconds.
        this.timeout = timeout ?? WorkfileWriteGate.DefaultTimeout;
    }

    public static WorkfileGatedFile Default() => new(new PropertiesFile(), new WorkfileWriteGate());

    public string? ReadText(string path) => inner.ReadText(path);

    public void WriteText(string path, string text)
    {
        // Only a file named exactly Workfile.sin, in any case, takes the gate; every other path is
        // written directly.
        if (!string.Equals(Path.GetFileName(path), "Workfile.sin", StringComparison.OrdinalIgnoreCase))
            inner.WriteText(path, text);
        else
        {
            // The full path is used so that relative and absolute spellings of the same Work map
            // to one mutex name.
            using var lease = gate.TryEnter(Path.GetDirectoryName(Path.GetFullPath(path))!, timeout)
                ?? throw new WorkfileBusyException(path);
            inner.WriteText(path, text);
        }
    }
}
