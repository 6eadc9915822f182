using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel
{
    // Backing fields of the view's selection, visibility and appearance properties (.2.cs); SyncFromAppearance fills them from the drawing.
    private IReadOnlyList<int> dbv = [];
    private bool dev;
    private int dew;
    private string dbw = string.Empty;
    private IReadOnlyList<ColorLegendEntry> dbx = [];
    private bool dby;
    private bool dbz;
    private bool dca;
    private bool dcb;
    private int dex;
    private int dey;
    private double dcc = 12;
    private int dez;
    private string dcd = string.Empty;
    private string dce = string.Empty;
    private string dcf = string.Empty;
    private string dcg = string.Empty;
    private string dch = string.Empty;
    private string dci = string.Empty;
    private string dcj = string.Empty;
    private string dck = string.Empty;
    private IReadOnlyList<AppearanceRowOption> dcl = [];
    private IReadOnlyList<AppearanceRowOption> dcm = [];

    private int dfa;
    private Rgba? dfb;
    private double? dfc;
    private AppearanceContextKind dfd;
    private bool dfe;
    private int dff;
    private bool dfg;
    private bool dfh;
    private bool dfi;

    // Writes an exported image (WriteImageFile): the bytes into the file at the path.
    private Func<string, byte[], Task>? ddv = (path, bytes) => File.WriteAllBytesAsync(path, bytes);

    // The running save of the frames (FramesTask).
    private Task? dbu;

    // The ceiling on the items a motion or frames sequence may hold (MotionMaxWeight).
    private long deg = SceneSequence.DefaultMaxWeight;

    // Whether a layer's difference from its convention (Diff) holds an edited atom or bond style; the label
    // text is a view choice of its own (LabelTextIndex), not part of the appearance.
    private static bool AtomChoiceEdited(AtomStyle diff) => diff with { LabelText = null } != AtomStyle.Empty;

    private static bool BondChoiceEdited(BondStyle diff) => diff != BondStyle.Empty;
}
