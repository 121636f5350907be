using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace GarviTor.Spatial.PointClouds
{
    /// <summary>
    /// Extensions on sets of points.
    /// </summary>
    public static class PointCloudExtensions
    {
        /// <summary>
        /// The translation that moves the centroid of the points to the origin.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The negated centroid, of length 3.</returns>
        public static Vector<double> GetTranslationToOrigin(this IEnumerable<GeoXYZDataPoint> points)
        {
            return Vector<double>.Build.DenseOfArray(new double[] { -points.Average(p => p.X), -points.Average(p => p.Y), -points.Average(p => p.Z) });
        }

        /// <summary>
        /// Applies a homogeneous transformation to every point.
        /// </summary>
        /// <param name="points">The points to transform.</param>
        /// <param name="transformation">A 4x4 homogeneous matrix acting on column vectors.</param>
        /// <returns>The transformed points.</returns>
        public static List<GeoXYZDataPoint> TransformBy(this IEnumerable<GeoXYZDataPoint> points, Matrix<double> transformation)
        {
            List<GeoXYZDataPoint> transformed = new List<GeoXYZDataPoint>();
            foreach (GeoXYZDataPoint point in points)
            {
                Vector<double> result = transformation * Vector<double>.Build.DenseOfArray(new double[] { point.X, point.Y, point.Z, 1 });
                transformed.Add(new GeoXYZDataPoint(result[0], result[1], result[2]));
            }

            return transformed;
        }
    }
}
