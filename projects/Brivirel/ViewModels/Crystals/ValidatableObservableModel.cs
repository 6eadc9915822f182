/*
 * Validates properties against registered rules and raises property-change and error-change
 * notifications on the UI thread. Derived classes fill _validations with per-property checks.
 * Validate reruns one property's checks and stores the resulting messages in _errors, which
 * GetErrors and HasErrors read. ValidateAndCanSave then calls the can-save hook.
 * VerifyAllValidations does this for every registered property and calls its own hook once at the
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BaseLibrary;
using BaseLibrary.Collections;

namespace Brivirel.ViewModels.Crystals;

public abstract class ValidatableObservableModel(IUIThreadServices uiThreadServices)
    : INotifyPropertyChanged, INotifyDataErrorInfo
{
    protected readonly IUIThreadServices uiThreadServices = uiThreadServices ?? throw new ArgumentNullException(nameof(uiThreadServices));

    protected abstract void ApplyCanSaveOnValidate();

    protected readonly IDictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
    /// <summary>
    /// Each rule's Func returns true when the value breaks the rule, and its message is then
    /// reported.
    /// </summary>
    protected readonly IDictionary<string, List<(Func<bool> validation, string message)>> _validations = new Dictionary<string, List<(Func<bool> validation, string message)>>();

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (PropertyChanged != null)
        {
            try
            {
                // The dispatch is not awaited, so handlers may run after this method returns.
                // PropertyChanged is read again inside the lambda, so a handler removed in the
                // meantime is not called.
                uiThreadServices.RunOnUIThreadAsync(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    protected bool HasError(string par)
    {
        if (string.IsNullOrEmpty(par) || !_validations.ContainsKey(par))
            return false;

        // Returns true if at least one rule for the property is currently failing.
        return _validations[par].Any(x => x.validation());
    }

    protected List<string>? GetError(string par)
    {
        if (string.IsNullOrEmpty(par) || !_validations.ContainsKey(par))
            return null;

        return _validations[par].Where(x => x.validation()).Select(x => x.message).ToList();
    }

    /// <summary>
    /// A null or whitespace name returns every property's messages flattened into one sequence. A
    /// name with no errors returns an empty list.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName)
    {
        if (string.IsNullOrWhiteSpace(propertyName))
            return _errors.SelectMany(x => x.Value);

        return _errors.ContainsKey(propertyName) && _errors[propertyName].Any()
            ? _errors[propertyName]
            : new List<string>();
    }

    protected void ValidateAndCanSave([CallerMemberName] string? propertyName = null)
    {
        Validate(propertyName);
        ApplyCanSaveOnValidate();
    }

    protected void Validate([CallerMemberName] string? propertyName = null)
    {
        if (!string.IsNullOrWhiteSpace(propertyName)) {
            // The old entry is removed first, so a property that now passes leaves nothing behind
            // and HasErrors can become false.
            if (_errors.ContainsKey(propertyName))
                _errors.Remove(propertyName);

            var error = GetError(propertyName);
            if (error?.Count > 0)
                _errors.Add(propertyName, error);
            // ErrorsChanged is raised after every validation, even when the messages did not
            // change.
            uiThreadServices.RunOnUIThreadAsync(() => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName)));
        }
    }

    protected void VerifyAllValidations()
    {
        ((IEnumerable<KeyValuePair<string, List<(Func<bool> validation, string message)>>>)_validations).Foreach(
            x => Validate(x.Key));
        // The hook runs once after all properties are checked, because Validate itself never calls
        // it.
        ApplyCanSaveOnVerifyAll();
    }

    public bool HasErrors
    {
        get { return _errors.Any(); }
    }

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>
    /// By default this reuses the per-property can-save hook.
    /// </summary>
    protected virtual void ApplyCanSaveOnVerifyAll()
    {
        ApplyCanSaveOnValidate();
    }
}
