using System.Numerics;
using Viewer3D;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>Target-centred camera fit tests.</summary>
internal static class CameraFitMath
{
    /// <summary>Whether a sphere is covered by the current target-centred view volume.</summary>
    /// <param name="camera">The camera.</param>
    /// <param name="center">The sphere centre.</param>
    /// <param name="radius">The sphere radius.</param>
    /// <returns><see langword="true"/> when the whole sphere lies within the view radius around the camera target.</returns>
    public static bool Contains(CameraState camera, Vector3 center, float radius)
    {
        // The whole sphere lies within the view radius only if its farthest point, centre distance
        // plus radius, does; e.g. distance 3 plus radius 1 passes for a view radius of 4.
        return Vector3.Distance(center, camera.Target) + radius <= camera.ViewRadius;
    }
}
