/*
 * Diffs two inscription texts: each is parsed into a tree of objects, and sibling lists on both
 * sides are walked together by a key built from the object's class, its first text parameter and a
 * duplicate counter. Keys found on only one side become added, removed or replaced structure
 * changes. Matched objects have their parameters compared by position after sorting by Index,
 * which yields refinement-state changes and numeric value changes with an optional z-score.
 * Parameters uses the same keys and path#position labels, so its labels match the ones Compare
 * looks up in esdById.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;

namespace Pelrenia.Runs;

/// <summary>
/// Compares two inscriptions object by object and parameter by parameter.
/// </summary>
public sealed partial class InscriptionDiff : IInscriptionDiff
{
    /// <summary>
    /// Used by every Parse call, so both sides of a comparison are parsed with the same services.
    /// </summary>
    readonly PelreniaTextServices textServices;

    /// <summary>
    /// Create a comparer.
    /// </summary>
    public InscriptionDiff(PelreniaTextServices textServices=null)
    {
        this.textServices=textServices??new PelreniaTextServices();
    }

    /// <summary>
    /// Compare two inscriptions.
    /// </summary>
    public InscriptionDiffResult Compare(string before,string after,
        IReadOnlyDictionary<string,double> esdById=null)
    {
        var values=new List<InscriptionValueChange>();
        var structure=new List<InscriptionStructureChange>();
        // Null texts are treated as empty, and the root list gets an empty parent path, so
        // top-level keys appear without a leading slash.
        CompareLists(Parse(before??string.Empty),Parse(after??string.Empty),string.Empty,
            esdById,values,structure);
        return new InscriptionDiffResult(values,structure);
    }

    /// <summary>
    /// Collect the parameters of an inscription in document order.
    /// </summary>
    public IReadOnlyList<InscriptionParameter> Parameters(string text)
    {
        var result=new List<InscriptionParameter>();
        CollectParameters(Parse(text??string.Empty),string.Empty,result);
        return result;
    }

    /// <summary>
    /// Walk the unique objects in document order.
    /// </summary>
    static void CollectParameters(List<ObjectFields> list,string parentPath,
        List<InscriptionParameter> result)
    {
        foreach(var item in Keyed(list))
        {
            string path=Join(parentPath,item.Key);
            // Position i counts every parameter after sorting by Index, including the non-numeric
            // ones skipped below, so labels match those built in CompareParameters; for example
            // the third parameter of atom[C1] under cell is cell/atom[C1]#3.
            var runs=(item.Value.Parameters??new()).OrderBy(p=>p.Index).ToList();
            for(int i=0;i<runs.Count;i++)
            {
                var read=ReadParameter(runs[i].Value);
                if(read.Number is double number)
                    result.Add(new InscriptionParameter($"{path}#{i+1}",number,read.Esd,
                        read.CorrectedEsd,read.Refinable));
            }
            CollectParameters(item.Value.Children,path,result);
        }
    }

    /// <summary>
    /// Parse an inscription into its objects.
    /// </summary>
    List<ObjectFields> Parse(string text)
    {
        // A fresh Pools is filled with this text's lines before GetObjects runs, so each parse
        // starts from its own pools.
        var pools=new Pools(textServices);
        pools.SetLines(Methods.GetLineList(text));
        return textServices.GetObjects(ref text,pools);
    }

    /// <summary>
    /// Compare lists entry against entry by their unique path.
    /// </summary>
    static void CompareLists(List<ObjectFields> before,List<ObjectFields> after,
        string parentPath,IReadOnlyDictionary<string,double> esdById,
        List<InscriptionValueChange> values,List<InscriptionStructureChange> structure)
    {
        var old=Keyed(before);
        var current=Keyed(after);
        var afterByKey=current.ToDictionary(x=>x.Key,x=>x.Value,StringComparer.Ordinal);
        var beforeByKey=old.ToDictionary(x=>x.Key,x=>x.Value,StringComparer.Ordinal);
        // Removed and added keep the document order produced by Keyed.
        var removed=old.Where(x=>!afterByKey.ContainsKey(x.Key)).ToList();
        var added=current.Where(x=>!beforeByKey.ContainsKey(x.Key)).ToList();
        // A single unnamed object swapped for a single unnamed object becomes one Replaced change
        // at the new key, e.g. removing sphere and adding ellipsoid gives "ellipsoid instead of
        // sphere"; named objects or any other counts fall through to separate Removed and Added
        // entries.
        if(removed.Count==1 && added.Count==1 && Name(removed[0].Value)==null
            && Name(added[0].Value)==null)
            structure.Add(new InscriptionStructureChange(InscriptionChangeKind.Replaced,
                Join(parentPath,added[0].Key),ReplacedLabel(removed[0].Value.ObjectClass,
                    added[0].Value.ObjectClass)));
        else
        {
            foreach(var item in removed)
                structure.Add(new InscriptionStructureChange(InscriptionChangeKind.Removed,
                    Join(parentPath,item.Key),"- "+Display(item.Value)));
            foreach(var item in added)
                structure.Add(new InscriptionStructureChange(InscriptionChangeKind.Added,
                    Join(parentPath,item.Key),"+ "+Display(item.Value)));
        }
        // Only keys present on both sides are descended into, so children of added or removed
        // objects produce no further changes.
        foreach(var item in old)
        {
            if(!afterByKey.TryGetValue(item.Key,out var match)) continue;
            string path=Join(parentPath,item.Key);
            CompareParameters(item.Value,match,path,esdById,values,structure);
            CompareLists(item.Value.Children,match.Children,path,esdById,values,structure);
        }
    }

    /// <summary>
    /// Compare the parameters of two matched objects.
    /// </summary>
    static void CompareParameters(ObjectFields old,ObjectFields current,string path,
        IReadOnlyDictionary<string,double> esdById,List<InscriptionValueChange> values,
        List<InscriptionStructureChange> structure)
    {
        var oldRuns=(old.Parameters??new()).OrderBy(p=>p.Index).ToList();
        var currentRuns=(current.Parameters??new()).OrderBy(p=>p.Index).ToList();
        // Parameters beyond the shorter list are ignored, so appending or dropping trailing
        // parameters reports nothing here.
        int count=System.Math.Min(oldRuns.Count,currentRuns.Count);
        for(int i=0;i<count;i++)
        {
            string label=$"{path}#{i+1}";
            var oldValue=ReadParameter(oldRuns[i].Value);
            var currentValue=ReadParameter(currentRuns[i].Value);
            // A refinement flip is reported only when both texts parse as numbers; the label is
            // just the class when the object has one parameter, otherwise class #n.
            if(oldValue.Refinable!=currentValue.Refinable
                && oldValue.Number is not null && currentValue.Number is not null)
                structure.Add(new InscriptionStructureChange(currentValue.Refinable
                    ? InscriptionChangeKind.Freed : InscriptionChangeKind.Fixed,label,
                    ParameterLabel(current,i,currentRuns.Count)
                        +(currentValue.Refinable ? " free" : " fixed")));
            // Non-numeric values and equal numbers are skipped; double.Equals also treats two NaN
            // values as equal.
            if(oldValue.Number is not double before || currentValue.Number is not double
                after || before.Equals(after))
                continue;
            // The after text's own esd wins, and esdById, keyed by the same path#n label, is only
            // a fallback.
            double? esd=currentValue.Esd
                ?? (esdById!=null && esdById.TryGetValue(label,out double e) ? e : null);
            // Before 1.20, after 1.26 and esd 0.02 give a z-score of 3; a zero, negative, infinite
            // or NaN esd leaves it null.
            double? zScore=esd is double value && value>0 && double.IsFinite(value)
                ? (after-before)/value : null;
            values.Add(new InscriptionValueChange(label,before,after,zScore));
        }
    }

    /// <summary>
    /// Assign addresses that are unique within the document.
    /// </summary>
    static List<(string Key,ObjectFields Value)> Keyed(List<ObjectFields> list)
    {
        // A null list yields an empty result, and objects without a class are dropped. The first
        // object with a given basis keeps it bare, and later ones get (2), (3) and so on, so two
        // atom[C1] siblings become atom[C1] and atom[C1](2).
        var result=new List<(string,ObjectFields)>();
        if(list==null) return result;
        var seen=new Dictionary<string,int>(StringComparer.Ordinal);
        foreach(var item in list)
        {
            if(item.ObjectClass==null) continue;
            string name=Name(item);
            string basis=name==null ? item.ObjectClass : item.ObjectClass+"["+name+"]";
            int number=seen.TryGetValue(basis,out int count) ? count+1 : 1;
            seen[basis]=number;
            result.Add((number==1 ? basis : $"{basis}({number})",item));
        }
        return result;
    }

    /// <summary>
    /// The object's first text parameter, if any.
    /// </summary>
    static string Name(ObjectFields item)
    {
        foreach(var runStruct in (item.Parameters??new())
            .OrderBy(p=>p.Index))
        {
            // Only ttText parameters count. Whitespace and then double quotes are stripped, so a
            // quoted C1 gives C1.
            if(runStruct.Type==Pelrenia.ProcessCodeBasic.ProcessTextServices.NodeType.ttText)
                return runStruct.Value.Trim().Trim('"');
        }
        return null;
    }

    /// <summary>
    /// Present an object.
    /// </summary>
    static string Display(ObjectFields item)
        => Name(item) ?? item.ObjectClass;

    /// <summary>
    /// Join a parent path and a child key.
    /// </summary>
    static string Join(string parent,string key)
        => parent.Length==0 ? key : parent+"/"+key;

    /// <summary>
    /// Label an object replacement.
    /// </summary>
    static string ReplacedLabel(string oldClass,string newClass)
        => newClass+" instead of "+oldClass;

    /// <summary>
    /// Label a parameter by its object and position.
    /// </summary>
    static string ParameterLabel(ObjectFields item,int index,int total)
        => total==1 ? item.ObjectClass : $"{item.ObjectClass} #{index+1}";

    /// <summary>
    /// Read a number and esds from a parameter text.
    /// </summary>
    static ParameterValue ReadParameter(string text)
    {
        // The pattern must match the whole text, so any extra word makes the parameter
        // non-numeric, with no number, esd or refinement.
        var match=NumberPattern().Match(text??string.Empty);
        if(!match.Success)
            return new ParameterValue(null,null,false);
        // Refinable is true for the @, !, $ and & markers, and false for # or no marker.
        bool restrained=match.Groups["marker"].Value is "@" or "!" or "$" or "&";
        // Invariant culture means a dot is always the decimal separator, whatever the machine's
        // locale.
        double? number=double.TryParse(match.Groups["value"].Value,
            NumberStyles.Float,CultureInfo.InvariantCulture,out double value)
            ? value : null;
        double? esd=match.Groups["esd"].Success
            && double.TryParse(match.Groups["esd"].Value,NumberStyles.Float,
                CultureInfo.InvariantCulture,out double esdValue)
            ? esdValue : null;
        // The factor is kept only when an esd was parsed, a *factor part is present, FromFactor
        // returns a value and IsValid accepts it; otherwise CorrectedEsd stays null.
        double? correctedEsd=esd is double e
            && match.Groups["factor"].Success
            && Pelrenia.Math.Nodes.CorrectedEsdFactor.FromFactor(e,
                match.Groups["factor"].Value.Trim()) is double factor
            && Pelrenia.Math.Nodes.CorrectedEsdFactor.IsValid(factor)
            ? factor : null;
        return new ParameterValue(number,esd,restrained,correctedEsd);
    }

    /// <summary>
    /// A parameter's number, esd, refinement state and esd factor.
    /// </summary>
    readonly record struct ParameterValue(double? Number,double? Esd,bool Refinable,
        double? CorrectedEsd=null);

    [GeneratedRegex(
        @"^\s*(?<marker>[@!$&#]?)\s*(?<value>[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*(?:\{[^±}]*±\s*(?<esd>[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*(?:\*(?<factor>[^}]*))?\})?\s*$",
        RegexOptions.CultureInvariant)]
    private static partial Regex NumberPattern();
}
