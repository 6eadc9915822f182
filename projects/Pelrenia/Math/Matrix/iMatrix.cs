namespace Pelrenia.Math.Matrix;

/// <summary>A real matrix read and written by row and column.</summary>
public interface iMatrix
{
    int RowCount { get; }

    int ColumnCount { get; }

    double this[int row, int column] { get; set; }
}
