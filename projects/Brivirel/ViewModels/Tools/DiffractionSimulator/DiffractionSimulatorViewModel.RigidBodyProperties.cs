using Unit = ReactiveUI.Primitives.RxVoid;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed partial class DiffractionSimulatorViewModel :
    ToolViewModelBase,
    ICrystalSceneInteraction
{
    private double rigidRotationY, rigidRotationZ, rigidShiftX, rigidShiftY, rigidShiftZ, rigidDistortionValue;
    private bool canEditRotationX, canEditRotationY, canEditRotationZ, canEditShiftX, canEditShiftY, canEditShiftZ, hasDistortionValue, hasDistortionDirection, hasDistortionPlane, writeReferenceCell, isFromActiveWork;
    private string fixedBySymmetryTip, distortionValueLabel, referenceCellReadout, rigidBodyReadout, rigidBodyWarning, rigidBodyNotice, makeRigidBodyTip, useInModelTip;
    private IReadOnlyList<string> rigidRotationTips, rigidShiftTips;
    private StructureDistortionKind rigidDistortion;
    private int rigidDirectionU, rigidDirectionV, rigidDirectionW, rigidPlaneH, rigidPlaneK, rigidPlaneL;

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidRotationY
    {
        get
        {
            return rigidRotationY;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidRotationY, value, "RigidRotationY");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidRotationZ
    {
        get
        {
            return rigidRotationZ;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidRotationZ, value, "RigidRotationZ");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftX
    {
        get
        {
            return rigidShiftX;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidShiftX, value, "RigidShiftX");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftY
    {
        get
        {
            return rigidShiftY;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidShiftY, value, "RigidShiftY");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftZ
    {
        get
        {
            return rigidShiftZ;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidShiftZ, value, "RigidShiftZ");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationX { get { return canEditRotationX; } private set { this.RaiseAndSetIfChanged(ref canEditRotationX, value, "CanEditRotationX"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationY { get { return canEditRotationY; } private set { this.RaiseAndSetIfChanged(ref canEditRotationY, value, "CanEditRotationY"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationZ { get { return canEditRotationZ; } private set { this.RaiseAndSetIfChanged(ref canEditRotationZ, value, "CanEditRotationZ"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftX { get { return canEditShiftX; } private set { this.RaiseAndSetIfChanged(ref canEditShiftX, value, "CanEditShiftX"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftY { get { return canEditShiftY; } private set { this.RaiseAndSetIfChanged(ref canEditShiftY, value, "CanEditShiftY"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftZ { get { return canEditShiftZ; } private set { this.RaiseAndSetIfChanged(ref canEditShiftZ, value, "CanEditShiftZ"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FixedBySymmetryTip { get { return fixedBySymmetryTip; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref fixedBySymmetryTip, value, "FixedBySymmetryTip"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public IReadOnlyList<string> RigidRotationTips { get { return rigidRotationTips; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref rigidRotationTips, value, "RigidRotationTips"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public IReadOnlyList<string> RigidShiftTips { get { return rigidShiftTips; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref rigidShiftTips, value, "RigidShiftTips"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public StructureDistortionKind RigidDistortion
    {
        get
        {
            return rigidDistortion;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidDistortion, value, "RigidDistortion");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidDistortionValue
    {
        get
        {
            return rigidDistortionValue;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidDistortionValue, value, "RigidDistortionValue");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionU
    {
        get
        {
            return rigidDirectionU;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidDirectionU, value, "RigidDirectionU");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionV
    {
        get
        {
            return rigidDirectionV;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidDirectionV, value, "RigidDirectionV");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionW
    {
        get
        {
            return rigidDirectionW;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidDirectionW, value, "RigidDirectionW");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneH
    {
        get
        {
            return rigidPlaneH;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidPlaneH, value, "RigidPlaneH");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneK
    {
        get
        {
            return rigidPlaneK;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidPlaneK, value, "RigidPlaneK");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneL
    {
        get
        {
            return rigidPlaneL;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref rigidPlaneL, value, "RigidPlaneL");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionValue { get { return hasDistortionValue; } private set { this.RaiseAndSetIfChanged(ref hasDistortionValue, value, "HasDistortionValue"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionDirection { get { return hasDistortionDirection; } private set { this.RaiseAndSetIfChanged(ref hasDistortionDirection, value, "HasDistortionDirection"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionPlane { get { return hasDistortionPlane; } private set { this.RaiseAndSetIfChanged(ref hasDistortionPlane, value, "HasDistortionPlane"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string DistortionValueLabel { get { return distortionValueLabel; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref distortionValueLabel, value, "DistortionValueLabel"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool WriteReferenceCell
    {
        get
        {
            return writeReferenceCell;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref writeReferenceCell, value, "WriteReferenceCell");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string ReferenceCellReadout { get { return referenceCellReadout; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref referenceCellReadout, value, "ReferenceCellReadout"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyReadout { get { return rigidBodyReadout; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref rigidBodyReadout, value, "RigidBodyReadout"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyWarning { get { return rigidBodyWarning; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref rigidBodyWarning, value, "RigidBodyWarning"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyNotice { get { return rigidBodyNotice; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref rigidBodyNotice, value, "RigidBodyNotice"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MakeRigidBodyTip { get { return makeRigidBodyTip; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref makeRigidBodyTip, value, "MakeRigidBodyTip"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsFromActiveWork { get { return isFromActiveWork; } private set { this.RaiseAndSetIfChanged(ref isFromActiveWork, value, "IsFromActiveWork"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string UseInModelTip { get { return useInModelTip; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref useInModelTip, value, "UseInModelTip"); } }

    public static IReadOnlyList<StructureDistortionKind> DistortionKinds { get; } = new[]
    {
        StructureDistortionKind.None,
        StructureDistortionKind.IsotropicScale,
        StructureDistortionKind.AxialAlongAxis,
        StructureDistortionKind.ShearInPlane,
    };

    public ReactiveCommand<Unit, Unit> DefineRigidBodyCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> RemoveRigidBodyCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> UseInModelCommand { get; private set; }

    internal Task UseInModelRun { get; private set; }
}
