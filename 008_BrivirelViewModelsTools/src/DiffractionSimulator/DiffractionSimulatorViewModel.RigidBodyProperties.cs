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
    private double atk, atl, atm, atn, ato, aqz;
    private bool atp, atq, atr, ats, att, atu, atv, atw, atx, aty, aud;
    private string aqv, arh, atz, aua, aub, auc, ari, arj;
    private IReadOnlyList<string> aqw, aqx;
    private StructureDistortionKind aqy;
    private int ara, arb, ard, are, arf, arg;

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidRotationY
    {
        get
        {
            return atk;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref atk, value, "RigidRotationY");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidRotationZ
    {
        get
        {
            return atl;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref atl, value, "RigidRotationZ");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftX
    {
        get
        {
            return atm;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref atm, value, "RigidShiftX");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftY
    {
        get
        {
            return atn;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref atn, value, "RigidShiftY");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidShiftZ
    {
        get
        {
            return ato;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref ato, value, "RigidShiftZ");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationX { get { return atp; } private set { this.RaiseAndSetIfChanged(ref atp, value, "CanEditRotationX"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationY { get { return atq; } private set { this.RaiseAndSetIfChanged(ref atq, value, "CanEditRotationY"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditRotationZ { get { return atr; } private set { this.RaiseAndSetIfChanged(ref atr, value, "CanEditRotationZ"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftX { get { return ats; } private set { this.RaiseAndSetIfChanged(ref ats, value, "CanEditShiftX"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftY { get { return att; } private set { this.RaiseAndSetIfChanged(ref att, value, "CanEditShiftY"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool CanEditShiftZ { get { return atu; } private set { this.RaiseAndSetIfChanged(ref atu, value, "CanEditShiftZ"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FixedBySymmetryTip { get { return aqv; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref aqv, value, "FixedBySymmetryTip"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public IReadOnlyList<string> RigidRotationTips { get { return aqw; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref aqw, value, "RigidRotationTips"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public IReadOnlyList<string> RigidShiftTips { get { return aqx; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref aqx, value, "RigidShiftTips"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public StructureDistortionKind RigidDistortion
    {
        get
        {
            return aqy;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref aqy, value, "RigidDistortion");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public double RigidDistortionValue
    {
        get
        {
            return aqz;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref aqz, value, "RigidDistortionValue");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionU
    {
        get
        {
            return ara;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref ara, value, "RigidDirectionU");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionV
    {
        get
        {
            return arb;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref arb, value, "RigidDirectionV");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidDirectionW
    {
        get
        {
            return ard;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref ard, value, "RigidDirectionW");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneH
    {
        get
        {
            return are;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref are, value, "RigidPlaneH");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneK
    {
        get
        {
            return arf;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref arf, value, "RigidPlaneK");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public int RigidPlaneL
    {
        get
        {
            return arg;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref arg, value, "RigidPlaneL");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionValue { get { return atv; } private set { this.RaiseAndSetIfChanged(ref atv, value, "HasDistortionValue"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionDirection { get { return atw; } private set { this.RaiseAndSetIfChanged(ref atw, value, "HasDistortionDirection"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool HasDistortionPlane { get { return atx; } private set { this.RaiseAndSetIfChanged(ref atx, value, "HasDistortionPlane"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string DistortionValueLabel { get { return arh; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref arh, value, "DistortionValueLabel"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool WriteReferenceCell
    {
        get
        {
            return aty;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref aty, value, "WriteReferenceCell");
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string ReferenceCellReadout { get { return atz; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref atz, value, "ReferenceCellReadout"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyReadout { get { return aua; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref aua, value, "RigidBodyReadout"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyWarning { get { return aub; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref aub, value, "RigidBodyWarning"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string RigidBodyNotice { get { return auc; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref auc, value, "RigidBodyNotice"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MakeRigidBodyTip { get { return ari; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref ari, value, "MakeRigidBodyTip"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsFromActiveWork { get { return aud; } private set { this.RaiseAndSetIfChanged(ref aud, value, "IsFromActiveWork"); } }

    [System.CodeDom.Compiler.GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string UseInModelTip { get { return arj; } [System.Diagnostics.CodeAnalysis.MemberNotNull("field")] private set { this.RaiseAndSetIfChanged(ref arj, value, "UseInModelTip"); } }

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
