using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>A rigid body of the inscription as refined: members, rotation, shift and distortion.</summary>
public class ResultsRigidBody
{
    public string Name { get; set; }
    /// <summary>The label of the origin atom.</summary>
    public string Origin { get; set; }
    public List<ResultsRigidBodyMember> Members { get; set; } = [];
    public NumberESD[] Rotation { get; set; } = [];
    public NumberESD[] Shift { get; set; } = [];
    public NumberESD[] Distortion { get; set; }
    /// <summary>The cell the body's geometry refers to (a, b, c, α, β, γ), and where it comes from.</summary>
    public double[] ReferenceCell { get; set; }
    public string ReferenceCellSource { get; set; }
}

/// <summary>A member of a rigid body: its label and symmetry, and whether it is the origin or a symmetry image.</summary>
public class ResultsRigidBodyMember
{
    public string Label { get; set; }
    public string Symmetry { get; set; }
    public bool IsOrigin { get; set; }
    public bool IsImage { get; set; }
}
