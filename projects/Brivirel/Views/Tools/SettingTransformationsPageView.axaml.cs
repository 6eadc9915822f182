/*
 * Builds the setting transformations page and commits the free-transformation field through its
 * view model's command whenever that field loses focus.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Brivirel.ViewModels.Tools.Crystallography;

namespace Brivirel.Views.Tools;

public partial class SettingTransformationsPageView: UserControl
{
	public SettingTransformationsPageView()
	{
		// Must run first, because loading the markup is what assigns the named freeTransformation
		// control used below.
		InitializeComponent();

		// Commit a typed transformation when the field loses focus.
		freeTransformation.LostFocus += (_, _) =>
			{
				// Skips silently if the DataContext is another type, free transformation is off,
				// or CanExecute refuses.
				if(DataContext is SettingTransformationsPageViewModel viewModel
				   && viewModel.UseFreeTransformation
				   && ((System.Windows.Input.ICommand)viewModel.CommitFreeTransformationCommand).CanExecute(null))
					((System.Windows.Input.ICommand)viewModel.CommitFreeTransformationCommand).Execute(null);
			};
	}
}
