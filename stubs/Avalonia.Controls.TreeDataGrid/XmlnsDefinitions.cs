// Stand-in for the Avalonia.Controls.TreeDataGrid package's XAML namespace: like the package, the stand-in's
// TreeDataGrid is written in XAML under Avalonia's own namespace, without a prefix.
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/avaloniaui", "Avalonia.Controls")]
