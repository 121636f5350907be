// Stand-in for the native Point Cloud Library wrapper, which can't be had here: point-to-point ICP
// with SVD estimation, in managed code on MathNet.Numerics.
using GarviTor.Spatial.ICP;
using GarviTor.Spatial.Transformations;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace GarviTor.Spatial.PCL
{
    /// <summary>
    /// Point cloud registration calls.
    /// </summary>
    public static class DllWrapper
    {
        private const int s_MaxIterations = 100;
        private const double s_Tolerance = 1e-10;

        /// <summary>
        /// Registers the comparison points onto the reference points by point-to-point ICP.
        /// </summary>
        /// <param name="referenceX">The x coordinates of the reference points.</param>
        /// <param name="referenceY">The y coordinates of the reference points.</param>
        /// <param name="referenceZ">The z coordinates of the reference points.</param>
        /// <param name="comparisonX">The x coordinates of the comparison points.</param>
        /// <param name="comparisonY">The y coordinates of the comparison points.</param>
        /// <param name="comparisonZ">The z coordinates of the comparison points.</param>
        /// <param name="options">The ICP options; each step is estimated by SVD.</param>
        /// <param name="results">The transformation that maps the comparison points onto the reference points.</param>
        /// <param name="verbose">Unused here.</param>
        /// <returns>Whether ICP converged.</returns>
        public static bool ICP3D(double[] referenceX, double[] referenceY, double[] referenceZ, double[] comparisonX, double[] comparisonY, double[] comparisonZ, ICPOptions options, out ICPResults results, bool verbose)
        {
            results = null;
            if (referenceX.Length < 3 || comparisonX.Length < 3)
                return false;

            Matrix<double> reference = Matrix<double>.Build.DenseOfRowArrays(referenceX, referenceY, referenceZ);
            Matrix<double> comparison = Matrix<double>.Build.DenseOfRowArrays(comparisonX, comparisonY, comparisonZ);
            Matrix<double> transformation = Matrix<double>.Build.DenseIdentity(4);

            for (int iteration = 0; iteration < s_MaxIterations; iteration++)
            {
                Matrix<double> paired = Matrix<double>.Build.Dense(3, comparison.ColumnCount);
                for (int i = 0; i < comparison.ColumnCount; i++)
                {
                    int nearest = 0;
                    for (int j = 1; j < reference.ColumnCount; j++)
                    {
                        if ((reference.Column(j) - comparison.Column(i)).L2Norm() < (reference.Column(nearest) - comparison.Column(i)).L2Norm())
                            nearest = j;
                    }
                    paired.SetColumn(i, reference.Column(nearest));
                }

                Vector<double> comparisonMean = comparison.RowSums() / comparison.ColumnCount;
                Vector<double> pairedMean = paired.RowSums() / paired.ColumnCount;
                Matrix<double> crossCovariance = comparison.MapIndexed((r, c, v) => v - comparisonMean[r]) * paired.MapIndexed((r, c, v) => v - pairedMean[r]).Transpose();
                Svd<double> svd = crossCovariance.Svd();
                Matrix<double> rotation = svd.VT.Transpose() * svd.U.Transpose();
                // A negative determinant is a reflection; flipping the weakest axis gives the
                // nearest proper rotation.
                if (rotation.Determinant() < 0)
                    rotation = svd.VT.Transpose() * Matrix<double>.Build.DiagonalOfDiagonalArray(new double[] { 1, 1, -1 }) * svd.U.Transpose();
                Vector<double> translation = pairedMean - rotation * comparisonMean;

                Matrix<double> step = translation.ToTransformationMatrix();
                step.SetSubMatrix(0, 0, rotation);
                transformation = step * transformation;
                comparison = (rotation * comparison).MapIndexed((r, c, v) => v + translation[r]);

                if ((step - Matrix<double>.Build.DenseIdentity(4)).FrobeniusNorm() < s_Tolerance)
                {
                    results = new ICPResults { Transformation = transformation };
                    return true;
                }
            }

            return false;
        }
    }
}
