namespace GarviTor.Spatial.ICP
{
    /// <summary>
    /// How ICP estimates each transformation step.
    /// </summary>
    public enum EstimationType
    {
        /// <summary>
        /// Rigid transformation from the SVD of the cross-covariance of the paired points.
        /// </summary>
        TransformationSvd
    }
}
