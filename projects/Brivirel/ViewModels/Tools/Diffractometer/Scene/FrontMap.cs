using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene
{
    /// <summary>Area-detector analytical map rendered as a raster on front.</summary>
    public sealed record FrontMap(
        int Rows,
        int Columns,
        double CellWidthMm,
        double CellHeightMm,
        IReadOnlyList<double> TwoThetaDeg,
        IReadOnlyList<double> ChiDeg,
        IReadOnlyList<bool> IsActive)
    {
        /// <summary>Values of one quantity, parallel to the active pixels.</summary>
        public IReadOnlyList<double> ValuesOf(FrontMapQuantity quantity)
        {
            // Any quantity other than Chi falls back to the 2-theta list, so a new enum member
            // would silently read 2-theta values.
            return quantity == FrontMapQuantity.Chi ? ChiDeg : TwoThetaDeg;
        }
    }
}
