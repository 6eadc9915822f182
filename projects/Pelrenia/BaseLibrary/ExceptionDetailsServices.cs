/*
 * Builds one text report from an exception chain: it walks InnerException from the outermost
 * exception down, writing each one's type, message, source, target method, Data entries and stack
 * trace under a numbered heading.
 */
using System.Collections;
using System.Text;

namespace BaseLibrary;

/// <summary>
/// Writes an exception with every inner exception, its data entries and stack traces.
/// </summary>
public class ExceptionDetailsServices : IExceptionDetailsServices
{
    public string ToDetailedString(System.Exception exception)
    {
        var text = new StringBuilder();
        int level = 0;
        for (System.Exception? ex = exception; ex is not null; ex = ex.InnerException, level++)
        {
            if (level > 0)
                text.AppendLine("--- Inner exception " + level + " ---");
            text.AppendLine(ex.GetType().FullName + ": " + ex.Message);
            if (ex.Source is not null)
                text.AppendLine("Source: " + ex.Source);
            if (ex.TargetSite is not null)
                text.AppendLine("Target: " + ex.TargetSite);
            foreach (DictionaryEntry entry in ex.Data)
                text.AppendLine("Data: " + entry.Key + " = " + entry.Value);
            if (ex.StackTrace is not null)
                text.AppendLine(ex.StackTrace);
            // An AggregateException's first inner exception is also its InnerException, so the
            // outer loop prints it; the others are rendered recursively here and therefore appear
            // before the chain continues with inner exception 1.
            if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count > 1)
                for (int i = 1; i < aggregate.InnerExceptions.Count; i++)
                    text.AppendLine("--- Aggregated exception " + i + " ---" + Environment.NewLine + ToDetailedString(aggregate.InnerExceptions[i]));
        }
        return text.ToString();
    }
}
