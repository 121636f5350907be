namespace GarviTor.Spatial.ICP
{
    /// <summary>
    /// Options of an ICP registration.
    /// </summary>
    public class ICPOptions
    {
        /// <summary>
        /// How each transformation step is estimated.
        /// </summary>
        public EstimationType TransformationEstimation { get; set; }
    }
}
