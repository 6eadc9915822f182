namespace Pelrenia.Objects.Atoms;

/// <summary>The Wyckoff position of a point and the point put on a Wyckoff position.</summary>
public interface IWyckoffServices
{
    /// <summary>The position of <paramref name="wyckoffInfos"/> (one setting's list) that holds the point; null when none does.</summary>
    WyckoffInfo GetWyckoffInfo(WyckoffInfo[] wyckoffInfos, double x, double y, double z);

    /// <summary>The point of the Wyckoff position nearest to (x, y, z) or to one of its equivalents.</summary>
    (double X, double Y, double Z) CalculePosition(WyckoffInfo wyckoffInfo, double x, double y, double z);
}
