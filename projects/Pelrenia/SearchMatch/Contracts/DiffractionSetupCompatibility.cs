using System;

namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// A tabela geometria x amostra, dita uma unica vez. Amostra implica geometria, pelo
/// montador do par; portanto nunca se conferem dois campos independentes: confere-se o par.
/// </summary>
public static class DiffractionSetupCompatibility
{
	/// <summary>Se o par geometria + amostra faz sentido.</summary>
	public static bool IsAllowed(DiffractionGeometry geometry, DiffractionSample sample)
		=> Reason(geometry, sample) is null;

	/// <summary>A geometria que uma amostra implica pelo proprio montador.</summary>
	public static DiffractionGeometry ImpliedGeometry(DiffractionSample sample)
		=> sample switch
		{
			DiffractionSample.FlatSpecimen => DiffractionGeometry.BraggBrentano,
			DiffractionSample.Capillary => DiffractionGeometry.Transmission,
			DiffractionSample.ThinFilm => DiffractionGeometry.BraggBrentano,
			_ => throw new ArgumentOutOfRangeException(nameof(sample), sample, "Amostra sem geometria implicada.")
		};

	/// <summary>A amostra que casa com uma geometria, quando so a geometria vem.</summary>
	public static DiffractionSample CompatibleSample(DiffractionGeometry geometry)
		=> geometry switch
		{
			DiffractionGeometry.BraggBrentano => DiffractionSample.FlatSpecimen,
			DiffractionGeometry.Gixd => DiffractionSample.FlatSpecimen,
			DiffractionGeometry.Transmission => DiffractionSample.Capillary,
			_ => throw new ArgumentOutOfRangeException(nameof(geometry), geometry, "Geometria sem amostra compativel.")
		};

	/// <summary>
	/// A razao do bloqueio, ou nulo quando o par faz sentido.
	/// </summary>
	public static string? Reason(DiffractionGeometry geometry, DiffractionSample sample)
	{
		// Only the capillary case decides the outcome, so flat specimens and thin films share
		// every rule; a new sample kind must be added here or it throws.
		var capillary = sample switch
		{
			DiffractionSample.FlatSpecimen => false,
			DiffractionSample.ThinFilm => false,
			DiffractionSample.Capillary => true,
			_ => throw new ArgumentOutOfRangeException(nameof(sample), sample, "Amostra sem regra de par.")
		};

		// Reflection geometries reject only capillaries, and transmission accepts only
		// capillaries; an unlisted geometry throws instead of returning a reason.
		return geometry switch
		{
			DiffractionGeometry.BraggBrentano => capillary
				? "A capillary is measured in transmission, not in reflection." : null,
			DiffractionGeometry.Gixd => capillary
				? "A capillary is measured in transmission, not in reflection." : null,
			DiffractionGeometry.Transmission => capillary
				? null : "Transmission needs a capillary; a flat specimen or a thin film is measured in reflection.",
			_ => throw new ArgumentOutOfRangeException(nameof(geometry), geometry, "Geometria sem regra de par.")
		};
	}
}
