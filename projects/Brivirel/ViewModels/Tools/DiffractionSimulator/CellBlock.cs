namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// A unit cell block found in the working text — what the cell edit helps write.
internal sealed record CellBlock(int Line, string Text);
