// Stand-in for Avalonia.Controls.IndexPath of Avalonia.Controls.TreeDataGrid (not served for Avalonia 12 under MIT):
// the position of a model in a tree source, one index per level.
namespace Avalonia.Controls;

/// <summary>Indices from the root collection down to a model; a single negative index selects nothing.</summary>
public readonly struct IndexPath : IEquatable<IndexPath>
{
    private readonly int[]? indices;

    public IndexPath(int index) => indices = [index];

    public IndexPath(IEnumerable<int> indices) => this.indices = indices.ToArray();

    public int Count => indices?.Length ?? 0;

    public int this[int level] => indices![level];

    /// <summary>True when the path names a model: at least one index, none negative.</summary>
    internal bool IsValid => Count > 0 && indices!.All(i => i >= 0);

    public static implicit operator IndexPath(int index) => new(index);

    public bool Equals(IndexPath other) => (indices ?? []).SequenceEqual(other.indices ?? []);
    public override bool Equals(object? obj) => obj is IndexPath other && Equals(other);
    public override int GetHashCode() => (indices ?? []).Aggregate(17, (h, i) => h * 31 + i);
    public static bool operator ==(IndexPath a, IndexPath b) => a.Equals(b);
    public static bool operator !=(IndexPath a, IndexPath b) => !a.Equals(b);
    public override string ToString() => "(" + string.Join(",", indices ?? []) + ")";
}
