/*
 * Code-behind for the files view, bound to FilesViewModel through a generic base control, whose
 * interaction requests pass straight through to that base.
 */
using System;
using System.Threading.Tasks;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Files;

namespace Brivirel.Views.Files;

public partial class FilesView : UserControlViewModelInterface<FilesViewModel>
{
    public FilesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Exceptions from the base call propagate unchanged, and a null result is returned as null.
    /// </summary>
    protected override async Task<object?> InteractionInvoke(char type, object? parameters)
    {
        object? result = null;
        try
        {
            result = await base.InteractionInvoke(type, parameters);
        }
        catch (Exception)
        {
            throw;
        }

        if (result != null)
        {
            return result;
        }

        return null;
    }
}
