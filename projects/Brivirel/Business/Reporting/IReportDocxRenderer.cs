using System.IO;

namespace Brivirel.Business.Reporting;

/// <summary>an abstract boundary for writing a report document to a byte stream as docx.</summary>
public interface IReportDocxRenderer
{
    /// <summary>writes the document to the stream.</summary>
    void Render(Pelrenia.Reporting.ReportDocument document, Stream output);
}
