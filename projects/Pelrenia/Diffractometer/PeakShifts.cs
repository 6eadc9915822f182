namespace Pelrenia.Diffractometer
{
    // Physical peak shifts, with their total in degrees.
    public sealed record PeakShifts
    {
        public required Quantity Displacement { get; init; }
        public Quantity? Transparency { get; init; }
        public Quantity? ThinSample { get; init; }
        public Quantity? FlatSpecimen { get; init; }
        /// <summary>
        /// The total is stored rather than derived here, so it must be set to agree with the
        /// entries above.
        /// </summary>
        public required double TotalDeg { get; init; }
    }
}
