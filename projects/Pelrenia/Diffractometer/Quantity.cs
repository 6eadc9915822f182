/*
 * Pairs a numeric value with a unit string and optional approximation and reference notes, and
 * converts implicitly to double so it can be used directly in arithmetic. That conversion keeps
 * only Value and drops the unit.
 */
namespace Pelrenia.Diffractometer
{
    public readonly record struct Quantity
    {
        public Quantity(double Value, string Unit, string? Approximation = null, string? Reference = null)
        {
            this.Value = Value;
            this.Unit = Unit;
            this.Approximation = Approximation;
            this.Reference = Reference;
        }

        public double Value { get; init; }
        public string Unit { get; init; }
        public string? Approximation { get; init; }
        public string? Reference { get; init; }

        public static implicit operator double(Quantity quantity) => quantity.Value;

        /// <summary>
        /// Lets callers unpack all four parts at once, as in var (v, u, a, r) = q.
        /// </summary>
        public void Deconstruct(out double Value, out string Unit, out string? Approximation, out string? Reference)
        {
            Value = this.Value;
            Unit = this.Unit;
            Approximation = this.Approximation;
            Reference = this.Reference;
        }
    }
}
