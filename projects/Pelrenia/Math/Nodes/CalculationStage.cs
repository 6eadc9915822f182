namespace Pelrenia.Math.Nodes;

/// <summary>The stage of a calculation in which a node was evaluated, for the reports of its problems.</summary>
public enum CalculationStage
{
    /// <summary>Converting the text into objects and nodes.</summary>
    Convert,
    /// <summary>The per-run preparation of the objects (PreCalculateNode, PreCalculate).</summary>
    PreCalculate,
    /// <summary>A calculation cycle of the refinement.</summary>
    CalculateCycle
}
