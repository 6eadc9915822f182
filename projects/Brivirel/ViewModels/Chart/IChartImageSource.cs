using System.Threading.Tasks;

namespace Brivirel.ViewModels.Chart
{
    /// <summary>
    /// Renders a chart as raw image data.
    /// </summary>
    public interface IChartImageSource
    {
        /// <summary>Encoded PNG bytes of the chart.</summary>
        byte[] RenderPng();

        /// <summary>The chart as an SVG document.</summary>
        string RenderSvg();

        /// <summary>Copies the encoded PNG to the clipboard.</summary>
        Task<bool> CopyPngAsync(byte[] png);
    }
}
