/*
 * Holds the settings of a flyout for turning reflections into Pelrenia text: reflection type, a 2θ
 * range with a matching d range, radiation and wavelength, and F² intensity options. Changing a
 * range end, the wavelength or the radiation recomputes the others through DiffractionMethods, and
 * the changing* flags stop each write from echoing back into the handler that caused it.
 */
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Basic;
using Pelrenia.Math;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Library;
public partial class FlyoutReflectionsToPelreniaViewModel : ViewModelBase
{
	public string[] ReflectionType { get; } =
	["ReflectionHKL", "ReflectionXI"];
	[Reactive]
	public partial object SelectedType { get; set; }
	[Reactive]
	public partial double DMin { get; set; }
	[Reactive]
	public partial double DMax { get; set; }
	public string[] Radiations { get; }
	[Reactive]
	public partial object SelectedRadiation { get; set; }
	[Reactive]
	public partial double Wavelength { get; set; }
	[Reactive]
	public partial bool UseF2AsIntensity { get; set; }
	public bool HasAtoms { get; private set; }
	[Reactive]
	public partial double F2Threshold { get; set; } = 0.001d;
	[Reactive]
	public partial double StandardIntensity { get; set; } = 100d;
	public FlyoutReflectionsToPelreniaViewModel()
	{
		Radiations = [.. Enum.GetNames(typeof(RadiationList.AnodeTube)), "Other"];
		SelectedRadiation = Radiations.FirstOrDefault(
			x => x.Equals("Cu", StringComparison.OrdinalIgnoreCase));

		// A named radiation writes its wavelength under changingWavelength, so the wavelength
		// handler keeps that selection; "Other" leaves the wavelength unchanged.
		this.WhenAnyValue(x => x.SelectedRadiation)
			.Subscribe(x =>
			{
				var y = x as string;
				if (y != "Other")
				{
					changingWavelength = true;
					Wavelength = RadiationList.GetWavelength(y);
					changingWavelength = false;
				}
			});
		// The lowest angle sets the largest d and the highest angle the smallest; subscribing here
		// already computes DMax from the initial 4° and the current wavelength.
		this.WhenAnyValue(x => x.TwoThetaMin)
			.Where(_ => !changingTwoThetaMin)
			.Subscribe(x =>
			{
				changingDMax = true;
				DMax = DiffractionMethods.CalculeDBragg(x, Wavelength);
				changingDMax = false;
			});
		this.WhenAnyValue(x => x.TwoThetaMax)
			.Where(_ => !changingTwoThetaMax)
			.Subscribe(x =>
			{
				changingDMin = true;
				DMin = DiffractionMethods.CalculeDBragg(x, Wavelength);
				changingDMin = false;
			});
		// Skip(1) ignores the value on subscription; angles derived from d are rounded to four
		// decimals.
		this.WhenAnyValue(x => x.DMax)
			.Skip(1)
			.Where(_ => !changingDMax)
			.Subscribe(x =>
			{
				changingTwoThetaMin = true;
				TwoThetaMin = Math.Round(
					DiffractionMethods.Calcule2ThetaBragg(x, Wavelength), 4);
				changingTwoThetaMin = false;
			});
		this.WhenAnyValue(x => x.DMin)
			.Skip(1)
			.Where(_ => !changingDMin)
			.Subscribe(x =>
			{
				changingTwoThetaMax = true;
				TwoThetaMax = Math.Round(
					DiffractionMethods.Calcule2ThetaBragg(x, Wavelength), 4);
				changingTwoThetaMax = false;
			});
		// The d limits are held and both angles are recomputed; a wavelength not set by the
		// radiation handler switches the selection to "Other", the last entry.
		this.WhenAnyValue(x => x.Wavelength)
			.Skip(1)
			.Subscribe(x =>
			{
				changingTwoThetaMin = true;
				TwoThetaMin = Math.Round(
					DiffractionMethods.Calcule2ThetaBragg(DMax, x), 4);
				changingTwoThetaMin = false;
				changingTwoThetaMax = true;
				TwoThetaMax = Math.Round(
					DiffractionMethods.Calcule2ThetaBragg(DMin, x), 4);
				changingTwoThetaMax = false;
				if (!changingWavelength)
				{
					SelectedRadiation = Radiations.Last();
				}
			});
		SelectedType = ReflectionType[0];
	}

	[Reactive]
	public partial double TwoThetaMin { get; set; } = 4d;
	[Reactive]
	public partial double TwoThetaMax { get; set; } = 150d;
	bool changingDMax;
	bool changingDMin;
	bool changingTwoThetaMin;
	bool changingTwoThetaMax;
	bool changingWavelength;
	/// <summary>
	/// Without atoms, F² intensity is switched off and the threshold is set to 0.
	/// </summary>
	public void SetHasAtoms(bool hasAtoms)
	{
		HasAtoms = hasAtoms;
		UseF2AsIntensity = hasAtoms;
		if (HasAtoms)
		{
			F2Threshold = 0.001;
		}
		else
		{
			F2Threshold = 0;
		}
	}
}
