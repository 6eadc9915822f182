/*
 * Declares the text formatting for results: R factors, chi-squared values, values with
 * uncertainties, unit suffixes, column headers and grouped counts.
 */
using BaseLibrary.Numbers;

namespace Brivirel.Business.Results;

public interface IResultFormatting
{
    string RFactor(double fraction);

    string Chi2Work(double chi2);

    string Chi2Full(double chi2);

    string ValueEsd(double value, double esd, string format);

    string ValueEsd(NumberESD number);

    string WithUnit(string value, string unit);

    string Header(string name, string unit);

    string Count(long count);
}
