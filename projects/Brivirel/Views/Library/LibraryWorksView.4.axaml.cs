using Brivirel.CustomControls;
using Brivirel.ViewModels.Library;

namespace Brivirel.Views.Library
{
    public partial class LibraryWorksView : UserControlViewModelInterface<LibraryWorksViewModel>
    {
    }
}
