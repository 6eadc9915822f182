namespace Pelrenia.Diffractometer;

/// <summary>Base type for sample geometries.</summary>
public abstract record SampleBase
{
}
