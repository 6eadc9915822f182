using System;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// Search request for crystal-structure entries. Each filter is nullable; a filter left null
    /// sets no bound here.
    /// </summary>
    public sealed class CodQuery
    {
        public int? Id { get; set; }

        public string? Formula { get; set; }
        public string? MineralName { get; set; }
        public string? ChemName { get; set; }
        public string? SpaceGroup { get; set; }
        public string? Title { get; set; }
        public string? Doi { get; set; }

        /// <summary>Kelvin bounds.</summary>
        public float? TempMin { get; set; }
        public float? TempMax { get; set; }

        /// <summary>Distinct-element count bounds.</summary>
        public int? NelMin { get; set; }
        public int? NelMax { get; set; }

        /// <summary>Element symbols that must be present.</summary>
        public string[]? ElementsMustInclude { get; set; }

        /// <summary>Element symbols that must be absent.</summary>
        public string[]? ElementsMustExclude { get; set; }

        [Obsolete("Use ElementsMustInclude instead.")]
        public string[]? Elements
        {
            // Alias sharing storage with ElementsMustInclude.
            get => ElementsMustInclude;
            set => ElementsMustInclude = value;
        }

        /// <summary>Crystal system codes to match.</summary>
        public int[]? LatticeIndices { get; set; }

        [Obsolete("Use LatticeIndices instead.")]
        public int? LatticeIndex
        {
            // Reads back a value only when exactly one index is set; several indices or none read
            // as null. Setting null clears the list.
            get => LatticeIndices?.Length == 1 ? LatticeIndices[0] : null;
            set => LatticeIndices = value is int index ? new[] { index } : null;
        }

        /// <summary>
        /// Skip entries that have been retracted. Defaults to true.
        /// </summary>
        public bool ExcludeRetracted { get; set; } = true;

        public string? Authors { get; set; }
        public string? Journal { get; set; }
        public int? YearMin { get; set; }
        public int? YearMax { get; set; }

        public double? AMin { get; set; }
        public double? AMax { get; set; }
        public double? BMin { get; set; }
        public double? BMax { get; set; }
        public double? CMin { get; set; }
        public double? CMax { get; set; }
        public double? VolMin { get; set; }
        public double? VolMax { get; set; }

        /// <summary>Experimental method of measurement.</summary>
        public string? Method { get; set; }

        /// <summary>
        /// Names a configured database to query; empty/unset resolves to the default.
        /// </summary>
        public string? DataBase { get; set; }

        /// <summary>
        /// Result cap when no other value is given.
        /// </summary>
        public int MaxResults { get; set; } = 200;

        /// <summary>
        /// Shallow copy: the array properties are shared, so editing an array's contents changes
        /// both queries.
        /// </summary>
        public CodQuery Clone() => (CodQuery)MemberwiseClone();
    }
}
