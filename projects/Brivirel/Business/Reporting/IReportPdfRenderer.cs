using System.IO;

namespace Brivirel.Business.Reporting;

/// <summary>an abstract boundary for writing a report document to a byte stream as pdf.</summary>
public interface IReportPdfRenderer
{
    /// <summary>writes the document as a pdf to the stream.</summary>
    void Render(Pelrenia.Reporting.ReportDocument document, Stream output);
}
