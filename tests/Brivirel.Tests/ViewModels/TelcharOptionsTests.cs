using Brivirel.Models.Job;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.Tests.ViewModels;

public class TelcharOptionsTests
{
    // A work without saved options: the lattice and instrument choices must be made before a run;
    // the choices made are what is saved, the restarts kept within 0..20.
    [Fact]
    public void FormIsValidOnlyOnceBothChoicesAreMade()
    {
        var vm = new TelcharOptionsViewModel(null, true, false, true, true, false);
        Assert.True(vm.IsInvalidForRun);

        vm.CalibrationMode = true;
        Assert.False(vm.IsValid);
        vm.RefineInstrumentParameters = false;
        vm.PerturbationRounds = 35;
        Assert.True(vm.IsValid);

        TelcharWorkOptions saved = vm.ToWorkOptions();
        Assert.True(saved.IsLatticeStandard);
        Assert.False(saved.RefineInstrumentParameters);
        Assert.False(saved.ProcessPreferredOrientation);
        Assert.Equal(20, saved.RestartCount);
        Assert.True(new TelcharOptionsViewModel(saved, false, true, false, false, true).IsValid);
    }
}
