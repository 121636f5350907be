using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;

namespace GarviTor.Spatial.PointMatching
{
    /// <summary>
    /// Extensions used to match sets of points.
    /// </summary>
    public static class PointMatchingExtensions
    {
        /// <summary>
        /// The bearing of each point about the origin.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>One bearing a point, in degrees clockwise from +Y, in [0, 360).</returns>
        public static double[] AnglesBetweenPoints(this IEnumerable<GeoXYZDataPoint> points)
        {
            // The caller's 0/360 wrap handling relies on every bearing lying in [0, 360).
            return points.Select(p => (Trig.RadianToDegree(Math.Atan2(p.X, p.Y)) + 360) % 360).ToArray();
        }
    }
}
