/*
 * Turns a cell calculation result and an optional packing measure into the string rows of a
 * CrystallographyInfo. Build calls one helper or inline projection per table, and each reads only
 * its own part of the result, so the order of the calls does not matter. Every number passes
 * through F, which fixes the decimals, uses the invariant culture and shows non-finite values as
 * blank cells. Missing parts of the input give missing rows or empty tables rather than errors.
 */
using System.Globalization;
using Pelrenia.CIF;
using Pelrenia.Results;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.Crystallography;

internal static class CrystallographyInfoBuilder
{
	/// <summary>
	/// Only the bond and angle tables are truncated to this many rows; the element, depth and
	/// valence tables keep every entry.
	/// </summary>
	internal const int MaxTableRows = 300;

	/// <summary>
	/// Throws only when result is null; a null packing just leaves the packing table empty.
	/// </summary>
	public static CrystallographyInfo Build( CellInscriptionResult result, PackingMeasure? packing )
	{
		ArgumentNullException.ThrowIfNull(result, nameof(result));

		List<InfoRow> cell = CellRows(result);
		List<InfoRow> composition = CompositionRows(result);

		List<ElementRow> elements = [];
		elements.AddRange(result.Composition.Select(e => new ElementRow
		(
			e.Element,
			F(e.AtomsPerCell, 3), F(e.AtomicMass, 4), F(e.MassFraction, 4), F(e.MassAttenuation, 2)
		)));
		IReadOnlyList<ElementRow> elementsCapped = [.. elements];

		List<InfoRow> absorption = AbsorptionRows(result);

		List<DepthRow> depths = [];
		// The depths arrive in millimetres and are multiplied by 1000 to show micrometres, e.g.
		// 0.0125 mm becomes "12.5".
		depths.AddRange(result.Depths.Select(d => new DepthRow
		(F(d.TwoTheta, 1), F(d.Depth50Mm * 1000, 1), F(d.Depth90Mm * 1000, 1), F(d.Depth99Mm * 1000, 1)) ));
		IReadOnlyList<DepthRow> depthsCapped = [.. depths];

		List<InfoRow> packingRows = PackingRows(packing);

		List<ValenceRow> valences = Valences(result.Cell);

		List<BondRow> bonds = [];
		// A null cell gives an empty list here, so Take and Select run on nothing and the bond
		// table stays empty.
		bonds.AddRange((result.Cell?.BondDistances ?? []).Take(MaxTableRows)
			.Select(b => new BondRow(b.CentralLabel, b.NeighborLabel, F(b.Distance, 4), b.Symmetry ?? string.Empty)) );
		IReadOnlyList<BondRow> bondsCapped = [.. bonds];

		List<AngleRow> angles = [];
		angles.AddRange((result.Cell?.BondAngles ?? []).Take(MaxTableRows)
			.Select(a => new AngleRow($"{a.Neighbor1Label} - {a.CentralLabel} - {a.Neighbor2Label}"
				,F(a.Angle, 2), a.Symmetry1 ?? string.Empty, a.Symmetry2 ?? string.Empty)));
		IReadOnlyList<AngleRow> anglesCapped = [.. angles];

		return new CrystallographyInfo(cell, composition, elementsCapped, absorption, depthsCapped
			,packingRows, valences, bondsCapped, anglesCapped);
	}

	private static List<InfoRow> CellRows( CellInscriptionResult r )
	{
		List<InfoRow> rows = [];
		ResultsCell? c = r.Cell;
		// The direct cell and the metric are checked separately, so either block of rows can
		// appear without the other.
		if( c is not null )
		{
			rows.Add(new InfoRow("Space group", c.SGHM, string.Empty));
			rows.Add(new InfoRow("a", F(c.A.Value, 5), "Å"));
			rows.Add(new InfoRow("b", F(c.B.Value, 5), "Å"));
			rows.Add(new InfoRow("c", F(c.C.Value, 5), "Å"));
			rows.Add(new InfoRow("α", F(c.Alpha.Value, 3), "°"));
			rows.Add(new InfoRow("β", F(c.Beta.Value, 3), "°"));
			rows.Add(new InfoRow("γ", F(c.Gamma.Value, 3), "°"));
		}
		CellMetric? m = r.Metric;
		if( m is not null )
		{
			rows.Add(new InfoRow("V", F(m.Volume, 4), "Å³"));
			rows.Add(new InfoRow("a*", F(m.AStar, 6), "Å⁻¹"));
			rows.Add(new InfoRow("b*", F(m.BStar, 6), "Å⁻¹"));
			rows.Add(new InfoRow("c*", F(m.CStar, 6), "Å⁻¹"));
			rows.Add(new InfoRow("α*", F(m.AlphaStar, 3), "°"));
			rows.Add(new InfoRow("β*", F(m.BetaStar, 3), "°"));
			rows.Add(new InfoRow("γ*", F(m.GammaStar, 3), "°"));
			rows.Add(new InfoRow("V*", F(m.ReciprocalVolume, 8), "Å⁻³"));
			AddMatrix(rows, "G", m.G, "Å²");
			AddMatrix(rows, "G*", m.GStar, "Å⁻²");
		}
		return rows;
	}

	/// <summary>
	/// Writes one row per matrix row, with three values separated by three spaces, e.g. {1, 0, 0}
	/// gives "1.00000   0.00000   0.00000". It reads indices 0 to 2 in both dimensions.
	/// </summary>
	private static void AddMatrix( List<InfoRow> rows, string name, double[,] matrix, string unit )
	{
		for( int i = 0; i < 3; i++ )
		{
			rows.Add(new InfoRow($"{name} row {i + 1}"
				,$"{F(matrix[i, 0], 5)}   {F(matrix[i, 1], 5)}   {F(matrix[i, 2], 5)}", unit));
		}
	}

	private static List<InfoRow> CompositionRows( CellInscriptionResult r )
	{
		List<InfoRow> rows =
		[
			new InfoRow("Formula", r.Formula, string.Empty),
			new InfoRow("Z", r.Z.ToString(CultureInfo.InvariantCulture), r.DeclaredZ is null ? "from the cell content" : "declared")
		];
		if( r.ZDiffers )
		{
			// The ! assumes that ContentZ has a value whenever ZDiffers is true.
			rows.Add(new InfoRow("Z from the cell content", r.ContentZ!.Value.ToString(CultureInfo.InvariantCulture)
				,"differs from the declared Z"));
		}
		rows.Add(new InfoRow("Formula mass", F(r.FormulaMass, 3), "g/mol"));
		rows.Add(new InfoRow("Calculated density", F(r.CalculatedDensity, 4), "g/cm³"));
		if( r.DeclaredDensity is { } declaredDensity )
		{
			rows.Add(new InfoRow("Declared density", F(declaredDensity, 4), "g/cm³"));
			// The relative difference appears only together with a declared density, and a
			// fraction such as 0.0123 is shown as "1.23" %.
			if( r.DensityRelativeDifference is { } difference )
			{
				rows.Add(new InfoRow("Relative difference", F(difference * 100, 2), "%"));
			}
		}
		rows.Add(new InfoRow("Atoms per volume", F(r.AtomsPerCubicAngstrom, 5), "Å⁻³"));
		return rows;
	}

	private static List<InfoRow> AbsorptionRows( CellInscriptionResult r )
	{
		return
		[
			new InfoRow("Wavelength", F(r.Lambda, 6), "Å"),
			new InfoRow("μ/ρ", F(r.MassAttenuation, 3), "cm²/g"),
			new InfoRow("μ (crystal)", F(r.LinearAttenuation, 3), "cm⁻¹"),
			new InfoRow("Packing fraction of the powder", F(r.PowderPackingFraction, 3), "assumed"),
			new InfoRow("Powder density", F(r.PowderDensity, 4), "g/cm³"),
			new InfoRow("μ (powder)", F(r.PowderLinearAttenuation, 3), "cm⁻¹"),
			new InfoRow("1/μ (powder)", F(r.PowderAttenuationLengthMm * 1000, 2), "µm")
		];
	}

	private static List<InfoRow> PackingRows( PackingMeasure? packing )
	{
		// A non-finite fraction drops the whole table, not only that cell.
		if( packing is null || !double.IsFinite(packing.Fraction) )
		{
			return [];
		}

		return
		[
			new InfoRow("Packing fraction of the spheres", F(packing.Fraction, 4), string.Empty),
			new InfoRow("Sphere volume", F(packing.SphereVolume, 3), "Å³"),
			new InfoRow("Cell volume", F(packing.CellVolume, 3), "Å³")
		];
	}

	private static List<ValenceRow> Valences( ResultsCell? cell )
	{
		// A site with several labels is shown as one entry such as "Fe1/Fe2".
		return (cell?.SiteValences ?? []).Select(v => new ValenceRow(string.Join("/", v.Labels)
			,v.Ion ,v.CoordinationNumber.ToString(CultureInfo.InvariantCulture)
			,F(v.MeanDistance, 4) ,F(v.BondValenceSum, 3))).ToList();
	}

	/// <summary>
	/// Shows value with a fixed number of decimals, e.g. F(3.14159, 2) gives "3.14". The invariant
	/// culture keeps '.' as the decimal separator under any UI culture. NaN and infinities give an
	/// empty string.
	/// </summary>
	internal static string F( double value, int digits )
	{
		return double.IsFinite(value)
			? value.ToString("F" + digits.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
			: string.Empty;
	}
}
