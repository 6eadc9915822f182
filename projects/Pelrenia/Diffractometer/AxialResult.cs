using System;

using static System.Math;

namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// The result of evaluating both adjustable slits of a large-sample configuration together. Optional members of type
    /// <see cref="double?"/> are null exactly when that aperture is not available on the configuration.
    /// </summary>
    /// <param name="SourceLengthMm">The length of the focused source in millimetres.</param>
    /// <param name="ExtentOnSampleMm">The length in millimetres the projected source illuminates on the sample surface.</param>
    /// <param name="IlluminatedSampleWidthMm">
    /// The beam-direction width of the sample actually struck, in millimetres; never larger than the sample's own width.
    /// </param>
    /// <param name="OverflowsSample">
    /// True when more of the source is projected onto the sample than the sample can reflect; in that case only the portion that falls
    /// within the sample contributes intensity.
    /// </param>
    /// <param name="FractionOnSample">The fraction of the source's width that falls within the sample edges.</param>
    /// <param name="IncidentDivergenceDeg">The combined incident divergence: geometric divergence and incident aperture added in quadrature.</param>
    /// <param name="IncidentGeometricDivergenceDeg">The full geometric divergence over the source and the illuminated part of the sample.</param>
    /// <param name="IncidentSollerApertureDeg">The incident Soller aperture in degrees, or null when none is available.</param>
    /// <param name="RecommendedIncidentApertureDeg">
    /// The incident diverging-slit opening this method recommends, or null when <see cref="IncidentSollerApertureDeg"/> is null.
    /// </param>
    /// <param name="ReceiverLengthMm">The length of the receiving slit in millimetres.</param>
    /// <param name="ExtentAtDetectorMm">
    /// The length in millimetres the sample occupies on the receiving slit and detector after reflection.
    /// </param>
    /// <param name="OverflowsReceiver">
    /// True when the sample reflects more than the receiving slit and detector can accept; in that case the captured intensity is limited
    /// by the geometric divergence rather than by either aperture.
    /// </param>
    /// <param name="DiffractedDivergenceDeg">The combined receiving divergence: geometric divergence and diffracted aperture added in quadrature.</param>
    /// <param name="DiffractedGeometricDivergenceDeg">The full geometric divergence over the illuminated part of the sample and the receiver.</param>
    /// <param name="DiffractedSollerApertureDeg">The diffracted Soller aperture in degrees, or null when none is available.</param>
    /// <param name="RecommendedDiffractedApertureDeg">
    /// The diffracted diverging-slit opening this method recommends, or null when <see cref="DiffractedSollerApertureDeg"/> is null.
    /// </param>
    /// <param name="ReductionRadiusMm">The radius of curvature the slit divergence is reduced toward, in millimetres.</param>
    /// <param name="ReducedSourceLength">The source's length projected onto <see cref="ReductionRadiusMm"/>.</param>
    /// <param name="ReducedSampleLength">The sample's illuminated length projected onto <see cref="ReductionRadiusMm"/>.</param>
    /// <param name="ReducedReceiverLength">The receiving slit's length projected onto <see cref="ReductionRadiusMm"/>.</param>
    /// <param name="RadiiDiffer">
    /// True when the incident and receiving radii of focus differ, so each divergence is evaluated at its own radius and the apertures
    /// returned here are not directly comparable to one another.
    /// </param>
    public sealed record AxialResult
    {
        public double SourceLengthMm { init; get; }
        public double ExtentOnSampleMm { init; get; }
        /// <summary>
        /// The beam-direction width of the sample actually struck, in millimetres; never larger than the sample's own width.
        /// </summary>
        public double IlluminatedSampleWidthMm { init; get; }
        public bool OverflowsSample { init; get; }
        /// <summary>
        /// A fraction of the source's width, so it is meant to lie between 0 and 1; it drops below
        /// 1 once more source is projected than the sample can reflect.
        /// </summary>
        public double FractionOnSample { init; get; }
        /// <summary>
        /// Geometric divergence and incident aperture add in quadrature, so a geometric value of 3°
        /// with an aperture of 4° gives 5°, never less than the larger of the two.
        /// </summary>
        public double IncidentDivergenceDeg { init; get; }
        public double IncidentGeometricDivergenceDeg { init; get; }
        /// <summary>
        /// Null exactly when the configuration has no incident aperture, and the recommended
        /// incident opening is then null too.
        /// </summary>
        public double? IncidentSollerApertureDeg { init; get; }
        public double? RecommendedIncidentApertureDeg { init; get; }
        public double ReceiverLengthMm { init; get; }
        public double ExtentAtDetectorMm { init; get; }
        public bool OverflowsReceiver { init; get; }
        /// <summary>
        /// Combined in quadrature in the same way as the incident divergence, from the geometric
        /// divergence and the diffracted aperture.
        /// </summary>
        public double DiffractedDivergenceDeg { init; get; }
        public double DiffractedGeometricDivergenceDeg { init; get; }
        /// <summary>
        /// Null exactly when the configuration has no diffracted aperture, and the recommended
        /// diffracted opening is then null too.
        /// </summary>
        public double? DiffractedSollerApertureDeg { init; get; }
        public double? RecommendedDiffractedApertureDeg { init; get; }
        /// <summary>
        /// The three reduced lengths below are projected onto this one radius, so they can be
        /// compared with each other directly.
        /// </summary>
        public double ReductionRadiusMm { init; get; }
        public double ReducedSourceLength { init; get; }
        public double ReducedSampleLength { init; get; }
        public double ReducedReceiverLength { init; get; }
        /// <summary>
        /// When true, each divergence is evaluated at its own radius, so the incident and
        /// diffracted apertures are not to be compared with one another.
        /// </summary>
        public bool RadiiDiffer { init; get; }
    }
}
