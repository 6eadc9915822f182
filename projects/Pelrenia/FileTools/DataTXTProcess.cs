using System.Globalization;
using System.Text;

namespace Pelrenia.FileTools;

/// <summary>
/// Reads and writes the XYE text of a diffractogram: one point a line, 2theta, intensity and an
/// optional error, separated by spaces, tabs, commas or semicolons. Blank lines and lines that open
/// with '#', '!' or '//' are skipped, as are text lines before the first point; a line after it
/// that does not read is an error. A point without an error column gets NaN, and NaN is not written.
/// </summary>
public class DataTXTProcess
{
    private static readonly char[] Separators = [' ', '\t', ',', ';'];

    public void ReadXYE(string text, out double[] x, out double[] y, out double[] e, List<Error> errors)
    {
        List<double> xs = [], ys = [], es = [];
        string[] lines = (text ?? string.Empty).Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line[0] == '#' || line[0] == '!' || line.StartsWith("//", StringComparison.Ordinal))
                continue;
            string[] fields = line.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length >= 2 && Number(fields[0], out double xi) && Number(fields[1], out double yi))
            {
                xs.Add(xi);
                ys.Add(yi);
                es.Add(fields.Length >= 3 && Number(fields[2], out double ei) ? ei : double.NaN);
            }
            else if (xs.Count > 0)
            {
                errors.Add(new Error { Line = i + 1, MessageError = "The line is not a point of 2theta, intensity and error: " + line });
            }
        }
        x = [.. xs];
        y = [.. ys];
        e = [.. es];
    }

    public void WriteXYE(ref string buffer, ref double[] x, ref double[] y, ref double[] e, List<Error> errors)
    {
        if (x == null || y == null || x.Length != y.Length || (e != null && e.Length != x.Length))
        {
            errors.Add(new Error { MessageError = "The 2theta, intensity and error columns differ in length." });
            return;
        }
        StringBuilder text = new();
        for (int i = 0; i < x.Length; i++)
        {
            text.Append(x[i].ToString("R", CultureInfo.InvariantCulture)).Append(' ').Append(y[i].ToString("R", CultureInfo.InvariantCulture));
            if (e != null && !double.IsNaN(e[i]))
                text.Append(' ').Append(e[i].ToString("R", CultureInfo.InvariantCulture));
            text.AppendLine();
        }
        buffer = text.ToString();
    }

    public static Task<(double[] x, double[] y, double[] e, List<Error> errors)> ReadXYEAsync(string text) => Task.Run(() =>
    {
        List<Error> errors = [];
        new DataTXTProcess().ReadXYE(text, out var x, out var y, out var e, errors);
        return (x, y, e, errors);
    });

    private static bool Number(string field, out double value) =>
        double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
