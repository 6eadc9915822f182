/*
 * Stores a dense matrix of doubles in a two-dimensional array and exposes it through the iMatrix
 * counts and indexer. The copy and jagged-row constructors both size the array first through the
 * (rows, columns) constructor, then fill it one element at a time.
 */
namespace Pelrenia.Math.Matrix;

/// <summary>A dense matrix kept in a two-dimensional array.</summary>
public sealed class MatrixArrays : iMatrix
{
    public MatrixArrays(int rows, int columns)
    {
        Arrays = new double[rows, columns];
    }

    /// <summary>A copy of another matrix.</summary>
    public MatrixArrays(iMatrix source) : this(source.RowCount, source.ColumnCount)
    {
        for (int i = 0; i < RowCount; i++)
            for (int j = 0; j < ColumnCount; j++)
                Arrays[i, j] = source[i, j];
    }

    /// <summary>A matrix from its rows.</summary>
    public MatrixArrays(double[][] rows) : this(rows.Length, rows.Length == 0 ? 0 : rows[0].Length)
    {
        // The column count comes from the first row, so every later row must be at least that
        // long. An empty rows array gives a 0×0 matrix.
        for (int i = 0; i < RowCount; i++)
            for (int j = 0; j < ColumnCount; j++)
                Arrays[i, j] = rows[i][j];
    }

    /// <summary>
    /// The indexer reads and writes this array directly, so a change made through either one shows
    /// in the other.
    /// </summary>
    public double[,] Arrays { get; }

    public int RowCount => Arrays.GetLength(0);

    public int ColumnCount => Arrays.GetLength(1);

    public double this[int row, int column]
    {
        get => Arrays[row, column];
        set => Arrays[row, column] = value;
    }
}
