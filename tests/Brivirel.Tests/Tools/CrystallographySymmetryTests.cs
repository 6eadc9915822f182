/*
 * Checks that the coordinator fills the five symmetry pages of the Crystallography tool for a
 * space group picked by its International Tables number, and that the explorer's reflection check
 * separates general absences, special-position absences and allowed reflections. ShowAsync builds
 * the shared explorer, gate and pages, hands the pages to one coordinator, and waits for its
 * update before any page is read. Any error the coordinator reports through its callback fails the
 * helper at once. This keeps a broken update from showing up later as a confusing empty-page
 * assertion.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.Crystallography;
using Pelrenia.CIF;
using static Pelrenia.Crystallography.Symbols;

namespace Brivirel.Tests.Tools;

public class CrystallographySymmetryTests
{
    // The symmetry pages of the Crystallography tool, fed by the coordinator over the space-group explorer,
    // for a group chosen without a structure.
    private static async Task<(SpaceGroupPageViewModel Group, SymmetryOperationsPageViewModel Operations, WyckoffPositionsPageViewModel Wyckoff,
        ReflectionConditionsPageViewModel Conditions, SettingTransformationsPageViewModel Settings)> ShowAsync(int number)
    {
        // Constructing ViewModelServices registers the test services in the static container as a
        // side effect. The instance is thrown away, but this must happen before the resolve on the
        // next line.
        _ = new ViewModelServices();
        var ui = Locator.ConstantContainer.Resolve<IUIThreadServices>();
        var explorer = new SpaceGroupExplorer(null);
        var gate = new CrystallographyEngineGate();
        // The first three pages are filled only through the coordinator. The conditions and
        // settings pages also use the explorer and gate themselves, and the settings page gets a
        // callback that finishes at once.
        var pages = (new SpaceGroupPageViewModel(), new SymmetryOperationsPageViewModel(), new WyckoffPositionsPageViewModel(),
            new ReflectionConditionsPageViewModel(explorer, gate, ui), new SettingTransformationsPageViewModel(explorer, gate, ui, (_, _) => Task.CompletedTask));
        Exception? fault = null;
        var coordinator = new CrystallographySymmetryCoordinator(explorer, gate, ui, e => fault = e,
            [pages.Item1, pages.Item2, pages.Item3, pages.Item4, pages.Item5]);
        // UpdateQuery takes a position in SpaceGroups, not the group number, so FindIndex turns
        // 225 or 14 into the index of that entry.
        coordinator.UpdateQuery(Array.FindIndex(SpaceGroups, g => g.ITCNumber == number), null);
        // Pages are read only after UpdateTask completes, so every assertion sees the finished
        // update.
        await coordinator.UpdateTask;
        Assert.Null(fault);
        return pages;
    }

    [Fact]
    public async Task Fm3mPagesShowGroupOperationsPositionsAndConditions()
    {
        var (group, operations, wyckoff, conditions, _) = await ShowAsync(225);

        Assert.Contains(group.Rows, r => r.Name == "Point group" && r.Value == "m-3m");
        // Fm-3m has four F-centring translations, so the 48 listed operations times 4 gives 192.
        Assert.Equal("48 of 192 operations: the others add the centring translations.", operations.CountText);
        // The multiplicities run from the special positions up to the general position 192l, which
        // equals the full operation count.
        Assert.Equal("4a 4b 8c 24d 24e 32f 48g 48h 48i 96j 96k 192l", string.Join(" ", wyckoff.Positions.Select(p => p.Multiplicity + p.Letter)));
        // Coordinates are joined by three spaces. 4a lists only (0,0,0), without its centring
        // images.
        Assert.Equal(["(0,0,0)"], wyckoff.Positions[0].Coordinates.Split("   "));
        Assert.Contains(conditions.General, c => c.ReflectionClass == "hkl" && c.Condition == "h+k = 2n");

        // A reflection of mixed parity breaks the F centring; an all-odd one is allowed.
        (conditions.H, conditions.K, conditions.L) = (1, 0, 0);
        await conditions.CheckTask;
        // For (1,0,0), h+k = 1 is odd, so the F condition makes the reflection absent.
        Assert.Equal(ReflectionStatus.AbsentGeneral, conditions.CheckStatus);
        (conditions.H, conditions.K, conditions.L) = (1, 1, 1);
        await conditions.CheckTask;
        // For (1,1,1), h+k, h+l and k+l are all 2, which is even, so the reflection is allowed.
        Assert.Equal(ReflectionStatus.Allowed, conditions.CheckStatus);
    }

    [Fact]
    public async Task P21cPagesShowScrewAndGlideConditionsAndEverySettingWithItsTransformation()
    {
        var (_, operations, _, conditions, settings) = await ShowAsync(14);

        // The 2(0,1/2,0) screw axis is what produces the 0k0: k = 2n condition. The c-glide
        // produces h0l: l = 2n.
        Assert.Contains(operations.Operations, o => o.Symbol.StartsWith("2(0,1/2,0)") && o.Element == "2-fold screw axis");
        Assert.Contains(conditions.General, c => c.ReflectionClass == "0k0" && c.Condition == "k = 2n");
        Assert.Contains(conditions.General, c => c.ReflectionClass == "h0l" && c.Condition == "l = 2n");
        Assert.True(settings.Options.Count > 3);
        Assert.All(settings.Options, o => Assert.NotEmpty(o.Transformation));
        // Exactly one setting is current, and it is the identity transformation with no origin
        // shift.
        Assert.Equal("a,b,c;0,0,0", Assert.Single(settings.Options, o => o.IsCurrent).Transformation);
    }

    // The reflection check of the conditions page: atoms only on 2a of P21/c (0,0,0 and 0,1/2,1/2) cancel every
    // reflection with k+l odd; an atom in the general position 4e gives it back.
    [Fact]
    public void SpecialPositionsAloneMakeAReflectionAbsent()
    {
        var explorer = new SpaceGroupExplorer(null);
        int index = Array.FindIndex(SpaceGroups, g => g.ITCNumber == 14);
        // The last three arguments are the letter, multiplicity and site symmetry of 2a in P21/c.
        // The general site 4e on the next line has site symmetry 1.
        var onA = new AtomWyckoffSite("Fe1", ["Fe"], 0, 0, 0, 'a', 2, "-1");
        var general = new AtomWyckoffSite("O1", ["O"], 0.12, 0.27, 0.38, 'e', 4, "1");

        // For (0,1,2), the class is 0kl, which has no general condition in this group. k+l = 3 is
        // odd, so only the 2a atoms' condition removes the reflection.
        ReflectionCheck check = explorer.Check(index, 0, 1, 2, [onA]);
        Assert.Equal(ReflectionStatus.AbsentSpecial, check.Status);
        Assert.Contains("k+l = 2n", check.Reason);
        Assert.Equal(ReflectionStatus.Allowed, explorer.Check(index, 0, 1, 2, [onA, general]).Status);
        // For (1,0,1), the class is h0l with l odd. That breaks the glide condition, so the
        // reflection is absent whatever the atoms are.
        Assert.Equal(ReflectionStatus.AbsentGeneral, explorer.Check(index, 1, 0, 1, [onA, general]).Status);
    }
}
