using System.Collections;

namespace Brivirel.ViewModels.Base.Forms;

/// <summary>
/// The fields of one form by name, in the order they were added.
/// </summary>
public sealed class FormFieldSet : IEnumerable<FormFieldState>
{
    private readonly List<KeyValuePair<string, FormFieldState>> fields = new();

    public FormFieldState this[string name] => fields.First(field => field.Key == name).Value;

    public void Add(string name, FormFieldState state) => fields.Add(new(name, state));

    /// <summary>
    /// Puts each error on the field whose key it names and clears the others; the first message of
    /// a field wins.
    /// </summary>
    public void SetValidationErrors(IEnumerable<(string Field, string Message)> errors)
    {
        var byKey = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (field, message) in errors)
            byKey.TryAdd(field, message);

        foreach (var state in this)
            state.SetValidationError(byKey.TryGetValue(state.Key, out var message) ? message : null);
    }

    public IEnumerator<FormFieldState> GetEnumerator() => fields.Select(field => field.Value).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
