using GarviTor.Spatial;

namespace GarviTor.Revo.DataProcessing
{
    /// <summary>
    /// A surveyed point.
    /// </summary>
    public class StaticPoint
    {
        /// <summary>
        /// The surveyed position.
        /// </summary>
        public GeoXYZDataPoint XYZ { get; set; }
    }
}
