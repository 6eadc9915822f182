/*
 * Creates a VirtualizingStackPanel through a context built from the given service provider, runs
 * an empty BeginInit/EndInit pair on it, and returns it as a plain object.
 */
namespace CompiledAvaloniaXaml {
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class CommandBarButtonStyles {
        private class BrushBuilders2 {

            public static object Build_450(global::System.IServiceProvider provider) {
                XamlIlContext.Context<global::Avalonia.Styling.Styles> context = CreateContext(provider);

                // The panel is stored as the context's intermediate root and read back from there,
                // so the returned instance is the one the context holds.
                context.IntermediateRoot = new global::Avalonia.Controls.VirtualizingStackPanel() ;
                object rootInstance19 = context.IntermediateRoot;

                ((global::System.ComponentModel.ISupportInitialize)rootInstance19).BeginInit();
                ((global::System.ComponentModel.ISupportInitialize)rootInstance19).EndInit();;

                return rootInstance19;
            }
        }
    }
}
