using Brivirel.ViewModels.Base.Forms;

namespace Brivirel.Tests.ViewModels;

public class FormFieldTests
{
    // A number box's states: a refused entry shows over the form's own finding, accepting clears
    // the refusal and leaves the finding, a new validation pass clears the finding.
    [Fact]
    public void RefusalAndValidationErrorShowInTurn()
    {
        var radius = new FormFieldState("Goniometer.Radius", "Radius", "mm", 1m, 1000m, "Goniometer radius.", 240);
        var set = new FormFieldSet { { "Radius", radius }, { "Scale", new FormFieldState("Scale", "Scale", "", 1m, 8m, "", 1) } };
        Assert.Same(radius, set["Radius"]);
        Assert.True(radius.Fits(1000m));
        Assert.False(radius.Fits(0.5m));

        set.SetValidationErrors([("Goniometer.Radius", "Too small for the detector."), ("Goniometer.Radius", "second")]);
        Assert.Equal("Too small for the detector.", radius.Error);
        Assert.Null(set["Scale"].Error);

        radius.Refuse("2000", 2000m, 240);
        Assert.True(radius.IsRefused);
        Assert.Equal("2000 mm is outside 1 to 1000 mm; 240 mm is kept.", radius.Error);

        radius.Accept();
        Assert.False(radius.IsRefused);
        Assert.Equal("Too small for the detector.", radius.Error);

        set.SetValidationErrors([]);
        Assert.Null(radius.Error);

        radius.SetDefault(200);
        Assert.Equal("Default: 200 mm", radius.DefaultText);
    }
}
