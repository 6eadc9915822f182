/*
 * Declares one contract: turning a cell value object into copy text.
 */
namespace Brivirel.CustomControls;

public interface ICopyTextColumn
{
    string CopyText(object cellValue);
}
