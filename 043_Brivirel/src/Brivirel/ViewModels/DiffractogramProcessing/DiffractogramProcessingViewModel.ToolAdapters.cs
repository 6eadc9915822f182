using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Tools;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
{
}
