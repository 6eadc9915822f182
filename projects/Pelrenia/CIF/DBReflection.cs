namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents a reflection entry in the CIF database.
    /// </summary>
    public class DBReflection
    {
        /// <summary>
        /// Gets or sets the unique identifier of the reflection.
        /// </summary>
        public int DBReflectionId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the crystal to which this reflection belongs.
        /// </summary>
        public int DBCrystalId { get; set; }

        /// <summary>
        /// Gets or sets the crystal to which this reflection belongs.
        /// </summary>
        public DBCrystal DBCrystal { get; set; }

        /// <summary>
        /// Gets or sets the h index of the reflection.
        /// </summary>
        public int H { get; set; }

        /// <summary>
        /// Gets or sets the k index of the reflection.
        /// </summary>
        public int K { get; set; }

        /// <summary>
        /// Gets or sets the l index of the reflection.
        /// </summary>
        public int L { get; set; }

        /// <summary>
        /// Gets or sets the d-spacing of the reflection (Å).
        /// </summary>
        public double D { get; set; }

        /// <summary>
        /// Gets or sets the normalized intensity of the reflection.
        /// </summary>
        public double Intensity { get; set; }
    }
}
