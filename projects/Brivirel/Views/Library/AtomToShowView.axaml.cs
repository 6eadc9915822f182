/*
 * Code-behind for an Avalonia user control whose layout comes from its AXAML markup.
 */
using Avalonia.Controls;
using Brivirel.ViewModels.Library;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

public partial class AtomToShowView : UserControl
  {
  public AtomToShowView()
    {
    // Builds the markup's controls; named elements are usable only after this call.
    InitializeComponent();
    }
  }
