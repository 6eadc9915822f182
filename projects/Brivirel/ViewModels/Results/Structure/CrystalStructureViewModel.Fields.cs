using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel
{
    // Backing fields of the view's selection, visibility and appearance properties (.Properties.cs); SyncFromAppearance fills them from the drawing.
    private IReadOnlyList<int> selectedItemIds = [];
    private bool hasSelection;
    private int hiddenAtomCount;
    private string hiddenAtomsText = string.Empty;
    private IReadOnlyList<ColorLegendEntry> colorLegend = [];
    private bool showAtoms;
    private bool showBonds;
    private bool showCell;
    private bool showPolyhedronCenters;
    private int colorSchemeIndex;
    private int labelTextIndex;
    private double labelSize = 12;
    private int backgroundIndex;
    private string hideElementText = string.Empty;
    private string hideSiteText = string.Empty;
    private string showOnlySiteText = string.Empty;
    private string noBondsSiteText = string.Empty;
    private string noBondsElementText = string.Empty;
    private string deleteBondTip = string.Empty;
    private string restoreBondsText = string.Empty;
    private string restoreBondsTip = string.Empty;
    private IReadOnlyList<AppearanceRowOption> atomRows = [];
    private IReadOnlyList<AppearanceRowOption> polyhedronRows = [];

    private int outlineIndex;
    private Rgba? sceneBackground;
    private double? outlineWidth;
    private AppearanceContextKind contextKind;
    private bool canDeleteSelectedBonds;
    private int removedBondCount;
    private bool hasRemovedBonds;
    private bool canUndo;
    private bool canRedo;

    // Writes an exported image (WriteImageFile): the bytes into the file at the path.
    private Func<string, byte[], Task>? writeImageFile = (path, bytes) => File.WriteAllBytesAsync(path, bytes);

    // The running save of the frames (FramesTask).
    private Task? framesTask;

    // The ceiling on the items a motion or frames sequence may hold (MotionMaxWeight).
    private long motionMaxWeight = SceneSequence.DefaultMaxWeight;

    // Whether a layer's difference from its convention (Diff) holds an edited atom or bond style; the label
    // text is a view choice of its own (LabelTextIndex), not part of the appearance.
    private static bool AtomChoiceEdited(AtomStyle diff) => diff with { LabelText = null } != AtomStyle.Empty;

    private static bool BondChoiceEdited(BondStyle diff) => diff != BondStyle.Empty;
}
