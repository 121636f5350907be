namespace GarviTor.Spatial.Transformations
{
    /// <summary>
    /// Rotations of points.
    /// </summary>
    public static class Rotations
    {
        /// <summary>
        /// Turns a point counter-clockwise about the Z axis.
        /// </summary>
        /// <param name="cos">The cosine of the angle.</param>
        /// <param name="sin">The sine of the angle.</param>
        /// <param name="point">The point to turn.</param>
        /// <returns>A new point turned in XY, with Z unchanged.</returns>
        public static GeoXYZDataPoint RotateXY(double cos, double sin, GeoXYZDataPoint point)
        {
            return new GeoXYZDataPoint(point.X * cos - point.Y * sin, point.X * sin + point.Y * cos, point.Z);
        }
    }
}
