using MathNet.Numerics.LinearAlgebra;

namespace GarviTor.Spatial.ICP
{
    /// <summary>
    /// The outcome of an ICP registration.
    /// </summary>
    public class ICPResults
    {
        /// <summary>
        /// The 4x4 homogeneous matrix that maps the comparison points onto the reference points.
        /// </summary>
        public Matrix<double> Transformation { get; set; }
    }
}
