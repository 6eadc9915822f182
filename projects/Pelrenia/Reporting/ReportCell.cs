using System.Globalization;
using BaseLibrary.Numbers;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// One typed cell of a <see cref="ReportTable"/>.
    ///
    /// Numbers stay doubles until display text is requested. Measured values
    /// keep their full <see cref="NumberESD"/> and are shown with its own
    /// text. Integers and labels are stored verbatim.
    /// </summary>
    public readonly record struct ReportCell(
        ReportCellKind Kind,
        string? Text,
        double Number,
        NumberESD Esd,
        string? Format)
    {
        /// <summary>
        /// Every non-Number cell also stores Number as NaN and leaves Esd at default, so equality
        /// between two Empty cells holds only through record struct field comparison, not through
        /// NaN arithmetic.
        /// </summary>
        public static ReportCell Empty => new(ReportCellKind.Empty, null, double.NaN, default, null);

        /// <summary>
        /// A label or string cell. Null or empty text gives <see cref="Empty"/>.
        /// </summary>
        public static ReportCell FromText(string? text)
            => string.IsNullOrEmpty(text) ? Empty : new(ReportCellKind.Text, text, double.NaN, default, null);

        /// <summary>
        /// A bare number; it is printed with "G6" unless
        /// <paramref name="format"/> overrides it. Non-finite values give
        /// <see cref="Empty"/>.
        /// </summary>
        public static ReportCell FromNumber(double value, string? format = null)
            => double.IsFinite(value) ? new(ReportCellKind.Number, null, value, default, format) : Empty;

        /// <summary>
        /// The int is widened to double in Number; every int fits exactly, and DisplayText casts it
        /// back to long, so 7 prints as "7" without "G6" rounding.
        /// </summary>
        public static ReportCell FromInteger(int? value)
            => value.HasValue ? new(ReportCellKind.Integer, null, value.Value, default, null) : Empty;

        /// <summary>
        /// An ESD quantity. A quantity without a finite value becomes a Text
        /// cell carrying the quantity's own text.
        /// </summary>
        public static ReportCell FromEsd(NumberESD value)
        {
            // A quantity with no value at all yields Empty, and its NumberText is never consulted.
            if (!value.HasValue) return Empty;
            // Non-finite values, such as NaN or infinity, keep the quantity's own text instead of
            // a numeric cell, so they never reach numeric formatting.
            if (!double.IsFinite(value.Value))
                return FromText(value.NumberText);
            // Number duplicates value.Value; DisplayText uses only Esd.NumberText for this kind.
            return new(ReportCellKind.Esd, null, value.Value, value, null);
        }

        /// <summary>The string written for this cell.</summary>
        public string DisplayText
            => Kind switch
            {
                ReportCellKind.Text => Text ?? string.Empty,

                ReportCellKind.Number => Format is null
                    ? Number.ToString("G6", CultureInfo.InvariantCulture)
                    : Number.ToString(Format, CultureInfo.InvariantCulture),

                ReportCellKind.Integer => ((long)Number).ToString(CultureInfo.InvariantCulture),

                ReportCellKind.Esd => Esd.NumberText ?? string.Empty,

                _ => string.Empty
            };
    }
}
