namespace GarviTor.Spatial
{
    /// <summary>
    /// A point in x, y, z coordinates.
    /// </summary>
    public class GeoXYZDataPoint
    {
        /// <summary>
        /// Creates a point at the given coordinates.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        public GeoXYZDataPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The x coordinate.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// The y coordinate.
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// The z coordinate.
        /// </summary>
        public double Z { get; }

        /// <summary>
        /// Moves the point back by an offset.
        /// </summary>
        /// <param name="offset">The offset to take away from this point.</param>
        /// <returns>A new point at this point less the offset.</returns>
        public GeoXYZDataPoint TranslatePoint(GeoXYZDataPoint offset)
        {
            return new GeoXYZDataPoint(X - offset.X, Y - offset.Y, Z - offset.Z);
        }
    }
}
