/*
 * Creates view-model CrystalToShow instances for the ITrackedCrystalFactory contract, either from
 * a single DBCrystal with its dictionary id or from a list of entries and an index into it,
 * handing each the crystal and UI-thread services.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Crystals;
using Brivirel.ViewModels.Crystals;
using CrystalToShow = Brivirel.ViewModels.Crystals.CrystalToShow; // the view-model crystal (ITrackedCrystal), not Brivirel.Models.Crystals.CrystalToShow
using Pelrenia.CIF;
using Pelrenia.Workspace;

namespace Brivirel.ViewModels.Library;
public sealed class CrystalToShowFactory : ITrackedCrystalFactory
{
	private readonly ICrystalServices? _crystalServices;
	private readonly IUIThreadServices? _uiThreadServices;
	public CrystalToShowFactory(
		ICrystalServices? crystalServices = null,
		IUIThreadServices? uiThreadServices = null)
	{
		_crystalServices = crystalServices;
		_uiThreadServices = uiThreadServices;
	}
	/// <summary>
	/// A service left null in the constructor is resolved from Locator.ConstantContainer at each
	/// create call, so it only has to be registered by then.
	/// </summary>
	private ICrystalServices CrystalServices =>
		_crystalServices ?? Locator.ConstantContainer.Resolve<ICrystalServices>();
	private IUIThreadServices UIThreadServices =>
		_uiThreadServices ?? Locator.ConstantContainer.Resolve<IUIThreadServices>();
	public ITrackedCrystal CreateManual(DBCrystal dbCrystal, int idDictionary)
	{
		return new CrystalToShow(dbCrystal, idDictionary, CrystalServices, UIThreadServices);
	}

	public ITrackedCrystal CreateFromList(DBCrystalToShowInList[] crystalsToShow, int index)
	{
		return new CrystalToShow(crystalsToShow, index, CrystalServices, UIThreadServices);
	}
}
