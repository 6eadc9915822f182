using Pelrenia.Enumerators;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Objects;

/// <summary>
/// An object of a Pelrenia text built from its <see cref="ObjectFields"/>: its parameters are
/// read according to the declarations the object class gives (<see cref="ParametersType"/>).
/// </summary>
public abstract class ObjectBase
{
    protected readonly IPools pools;

    protected ObjectBase(ObjectFields fields)
    {
        pools = fields.Pools;
        ObjectClass = fields.ObjectClass;
        Line = fields.Line;
        Parameters = ReadParameters(fields);
        VerifyProcess();
    }

    public string ObjectClass { get; }

    public int Line { get; }

    /// <summary>The parameters as read, one per declared parameter of the form that matched; null ones for those left out.</summary>
    public List<PropertyBase> Parameters { get; }

    /// <summary>The declared forms: for each form, the kind of each parameter.</summary>
    protected virtual PropertyType[][] ParametersType => [];

    /// <summary>The names of the parameters of each form.</summary>
    protected virtual string[][] ParametersIdentifier => [];

    /// <summary>The lower limits of parameters of each form.</summary>
    protected virtual (int index, object min, bool isInclude)[][] ParameterMin => [];

    /// <summary>The parameters of each form that need others to be given.</summary>
    protected virtual (int index, bool[] dependencies)[][] ParameterDependences => [];

    /// <summary>Evaluates what the object needs from its nodes before a calculation.</summary>
    public virtual void PreCalculateNode()
    {
    }

    /// <summary>Checks the values read; problems go to the pools' errors.</summary>
    protected virtual void VerifyProcess()
    {
    }

    private List<PropertyBase> ReadParameters(ObjectFields fields)
    {
        var result = new List<PropertyBase>();
        PropertyType[][] forms = ParametersType;
        if (forms.Length == 0) return result;

        // The first form that takes the number of tokens given, and has every required parameter.
        int count = fields.Parameters.Count;
        PropertyType[] form = forms.FirstOrDefault(f => count <= f.Length
                                  && f.Skip(count).All(t => (t & PropertyType.NotNullable) == 0))
                              ?? forms[0];
        if (count > form.Length || form.Skip(count).Any(t => (t & PropertyType.NotNullable) != 0))
            ((IErrorSink)pools).ErrorsWrite(Line, 1132, ObjectClass,
                $"{ObjectClass} takes {form.Count(t => (t & PropertyType.NotNullable) != 0)} to {form.Length} parameters: {count} given");

        for (int i = 0; i < form.Length; i++)
        {
            bool given = i < count;
            if ((form[i] & PropertyType.String) != 0)
            {
                result.Add(new PropertyString(given ? fields.Parameters[i].Value.Trim().Trim('"') : null));
                continue;
            }
            if (!given)
            {
                result.Add(new PropertyDecimal(null));
                continue;
            }
            try
            {
                result.Add(new PropertyDecimal(pools.ReadNode(fields.Parameters[i].Value, Line, i)));
            }
            catch (FormatException e)
            {
                ((IErrorSink)pools).ErrorsWrite(Line, 1200, ObjectClass, e.Message);
                result.Add(new PropertyDecimal(null));
            }
        }
        return result;
    }
}
