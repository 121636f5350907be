using MathNet.Numerics.LinearAlgebra;

namespace GarviTor.Spatial.Transformations
{
    /// <summary>
    /// Extensions that build transformation matrices.
    /// </summary>
    public static class TransformationExtensions
    {
        /// <summary>
        /// The homogeneous matrix of a translation.
        /// </summary>
        /// <param name="translation">The translation, of length 3.</param>
        /// <returns>The 4x4 identity with the translation in its last column.</returns>
        public static Matrix<double> ToTransformationMatrix(this Vector<double> translation)
        {
            Matrix<double> matrix = Matrix<double>.Build.DenseIdentity(4);
            matrix.SetSubMatrix(0, 3, translation.ToColumnMatrix());
            return matrix;
        }
    }
}
