namespace Pelrenia.Diffractometer
{
    /// <summary>Whether an object is in the FPA phase drawing or the measured experimental layout.</summary>
    public enum FpaPlacement { Phase, Experimental }
}
