#pragma warning disable IDE1006
namespace Brivirel.Views.Tools.Diffractometer {
	using Avalonia;
	using Avalonia.Controls;

	/// <summary>The monochromator window options.</summary>
	public partial class MonochromatorOptionsView: UserControl {
		/// <summary>Initializes a new instance of the <see cref="MonochromatorOptionsView"/> class.</summary>
		public MonochromatorOptionsView() {
			// Loads the paired markup, which builds every field and binding; without it the panel
			// stays empty.
			this.InitializeComponent();
		}
	}
}
