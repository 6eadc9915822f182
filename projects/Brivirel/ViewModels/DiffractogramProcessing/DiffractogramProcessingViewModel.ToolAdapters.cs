using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
{
}
