namespace Pelrenia.Objects;

/// <summary>A block of points that enters the objective function: its data, its computed values and their
/// derivatives with respect to the fitted variables.</summary>
public interface ICalculeYc
{
    /// <summary>True while the stored data changed since the last evaluation.</summary>
    bool XYEChanged { get; }

    /// <summary>The number of points of the block.</summary>
    int NPoints { get; }

    /// <summary>The abscissas, one array per series.</summary>
    double[][] X { get; }

    /// <summary>The observed values, one array per series.</summary>
    double[][] Y { get; }

    /// <summary>The weights, one array per series.</summary>
    double[][] W { get; }

    /// <summary>The computed values, one array per series.</summary>
    double[][] Yc { get; }

    /// <summary>The background values, one array per series.</summary>
    double[][] Yb { get; }

    /// <summary>Prepares the nodes before the evaluation.</summary>
    void PreCalculateNode();

    /// <summary>Prepares the evaluation.</summary>
    void PreCalculate();

    /// <summary>Computes the values at the current state.</summary>
    void CalculateYc(bool isDerivate = false);

    /// <summary>Computes the derivatives with respect to one variable; returns true when they are all zero.</summary>
    bool CalculeYDeriv(int varToDeriv, int indexExperimental, bool isDualSide, int localTerminalLevel);

    /// <summary>Saves the computed values before the derivative pass.</summary>
    void SaveYcBeforeOptimization();

    /// <summary>Prepares the sparse derivative strategy.</summary>
    void PrepareSparseDerivative(bool dualSide);
}
