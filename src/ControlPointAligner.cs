using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GarviTor.Revo.DataProcessing;
using GarviTor.Spatial;
using GarviTor.Spatial.ICP;
using GarviTor.Spatial.PCL;
using GarviTor.Spatial.PointClouds;
using GarviTor.Spatial.PointMatching;
using GarviTor.Spatial.Transformations;
using GarviTor.Utilities.Collections;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace GarviTor.Registration.ICP
{
    public static class ControlPointAligner
    {
        /// <summary>
        /// Homogonous transform comparison control points to match reference control points.
        /// </summary>
        /// <param name="allComparisonStatics">Flatwork data for Flatwork comparison metrics if comparison is flatwork and entering only to use the ICP for indices.</param>
        /// <param name="matchedReferenceControlPoints">Collection of points to use as transformation fit points.</param>
        /// <param name="matchedComparisonControlPoints">Points to be transformed to fit matchedReferenceControlPoints.</param>
        /// <param name="firstMatchingCountComparisonControlPoints">Collection of matching comparisonControlPoints.</param>
        /// <param name="alignedAllComparisonPoints">The xyz coordinates of the transformed allComparisonStatics.</param>
        /// <param name="alignedMatchingCountComparisonPoints">The xyz coordinates of the transformed firstMatchingCountComparisonControlPoints.</param>
        /// <param name="icpFailed">Whether the fine ICP registration failed and only the coarse transformation was applied.</param>
        /// <param name="errorMessage">The error message of ICP unable to transform.</param>
        /// <returns>Whether the transformation was successful.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "5#", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "<Pending>")]
        public static bool AlignControlPointsAllowingCoarseOnly(IList<StaticPoint> allComparisonStatics, IList<GeoXYZDataPoint> matchedReferenceControlPoints, IList<GeoXYZDataPoint> matchedComparisonControlPoints, IList<GeoXYZDataPoint> firstMatchingCountComparisonControlPoints, ref IList<GeoXYZDataPoint> alignedAllComparisonPoints, ref IList<GeoXYZDataPoint> alignedMatchingCountComparisonPoints, out bool icpFailed, out String errorMessage)
        {
            icpFailed = false;

            if (!AlignControlPoints(allComparisonStatics, matchedReferenceControlPoints, matchedComparisonControlPoints, firstMatchingCountComparisonControlPoints, ref alignedAllComparisonPoints, ref alignedMatchingCountComparisonPoints, out errorMessage, true))
            {
                // The coarse-only outcome is recognised only by comparing against this exact
                // message, so the text returned on ICP failure must stay identical to
                // s_ICPFailureMessage.
                if (errorMessage == s_ICPFailureMessage)
                {
                    icpFailed = true;
                    // The coarse-only case counts as success, and icpFailed tells the caller that
                    // the fine fit was not applied.
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This text is also the signal AlignControlPointsAllowingCoarseOnly uses to treat an ICP
        /// failure as a coarse-only success.
        /// </summary>
        private const String s_ICPFailureMessage = "ICP fine registration did not converge.";

        /// <summary>
        /// Homogonous transform comparison control points to match reference control points.
        /// </summary>
        /// <param name="allComparisonStatics">Flatwork data for Flatwork comparison metrics if comparison is flatwork and entering only to use the ICP for indices.</param>
        /// <param name="matchedReferenceControlPoints">Collection of points to use as transformation fit points.</param>
        /// <param name="matchedComparisonControlPoints">Points to be transformed to fit matchedReferenceControlPoints.</param>
        /// <param name="firstMatchingCountComparisonControlPoints">Collection of matching comparisonControlPoints.</param>
        /// <param name="alignedAllComparisonPoints">The xyz coordinates of the transformed allComparisonStatics.</param>
        /// <param name="alignedMatchingCountComparisonPoints">The xyz coordinates of the transformed firstMatchingCountComparisonControlPoints.</param>
        /// <param name="errorMessage">The error message of ICP unable to transform.</param>
        /// <param name="allowCoarseOnly">Should a coarse transformation using NDT and ICP be applied even if ICP fails followed by a translation calculated from the original matched control points</param>
        /// <returns>Whether the transformation was successful.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "5#", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#", Justification = "Pending")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "<Pending>")]
        public static bool AlignControlPoints(IList<StaticPoint> allComparisonStatics, IList<GeoXYZDataPoint> matchedReferenceControlPoints, IList<GeoXYZDataPoint> matchedComparisonControlPoints, IList<GeoXYZDataPoint> firstMatchingCountComparisonControlPoints, ref IList<GeoXYZDataPoint> alignedAllComparisonPoints, ref IList<GeoXYZDataPoint> alignedMatchingCountComparisonPoints, out String errorMessage, bool allowCoarseOnly = false)
        {
            // Outputs are cleared first so that every early failure leaves both aligned
            // collections null.
            alignedAllComparisonPoints = null;
            alignedMatchingCountComparisonPoints = null;

            if (allComparisonStatics.IsNullOrEmpty())
            {
                errorMessage = "No comparison points to align.";
                return false;
            }

            if (matchedReferenceControlPoints.IsNullOrEmpty() || matchedComparisonControlPoints.IsNullOrEmpty())
            {
                errorMessage = "No matched points to use for alignment.";
                return false;
            }

            // Reference and comparison control points are paired by index in the later Zip calls,
            // so the lists must be the same length and in matching order.
            if (matchedReferenceControlPoints.Count != matchedComparisonControlPoints.Count)
            {
                errorMessage = "Number of matched points do not match.";
                return false;
            }

            Vector<double> refCenter = matchedReferenceControlPoints.GetTranslationToOrigin();
            Matrix<double> coarseTranslationMatrixReference = refCenter.ToTransformationMatrix();
            // The negated reference translation maps results from the centred working frame back
            // to the reference frame, so it is applied last to every output.
            Matrix<double> indexTranslationMatrixReference = (refCenter * -1).ToTransformationMatrix();
            // Comparison points are centred on their own matched control points, so both sets
            // share an origin before the rotation is estimated.
            Matrix<double> coarseTranslationMatrixRegToRef = matchedComparisonControlPoints.GetTranslationToOrigin().ToTransformationMatrix();

            IList<GeoXYZDataPoint> transformedReferenceControlPoints = matchedReferenceControlPoints.TransformBy(coarseTranslationMatrixReference);
            List<GeoXYZDataPoint> transformedComparisionControlPoints = matchedComparisonControlPoints.TransformBy(coarseTranslationMatrixRegToRef);

            // The rotation is estimated in the XY plane from per-point angles, and Z is only
            // shifted by the mean delta.
            double[] refAngles = transformedReferenceControlPoints.AnglesBetweenPoints();
            IEnumerable<double> diffBetweenComparisionAngleAndReferenceAngle = transformedComparisionControlPoints.AnglesBetweenPoints().Zip(refAngles, (x, y) => x - y);
            // Points with zero difference are counted together with the positive ones. If all or
            // none of the differences are non-negative, no wrap adjustment is made.
            int countOfNonNegativeAngleDiffs = diffBetweenComparisionAngleAndReferenceAngle.Count(x => x >= 0);

            // When the angle differences mix signs, some may straddle the 0/360 boundary. If the
            // first negative difference plus 360 lands within 30 degrees of the first non-negative
            // one, every negative difference is shifted up by 360 so the average is not pulled
            // halfway round the circle. For example, differences of 350 and -5 give 355 and 350
            // after the shift, averaging 352.5 rather than 172.5.
            if (countOfNonNegativeAngleDiffs > 0 && countOfNonNegativeAngleDiffs < diffBetweenComparisionAngleAndReferenceAngle.Count())
            {
                Double firstNegativeDiff = diffBetweenComparisionAngleAndReferenceAngle.Where(x => x < 0).FirstOrDefault() + 360;
                Double firstPositiveDiff = diffBetweenComparisionAngleAndReferenceAngle.Where(x => x >= 0).FirstOrDefault();

                if (Math.Abs(firstNegativeDiff - firstPositiveDiff) < 30)
                    diffBetweenComparisionAngleAndReferenceAngle = diffBetweenComparisionAngleAndReferenceAngle.Select(x => x < 0 ? x + 360 : x);
            }

            // A single rotation is taken as the mean of the per-pair angle differences in degrees.
            double rotationInRadians = Trig.DegreeToRadian(diffBetweenComparisionAngleAndReferenceAngle.Average());
            double cosOfRotationAngle = Trig.Cos(rotationInRadians);
            double sinOfRotationAngle = Trig.Sin(rotationInRadians);
            IEnumerable<GeoXYZDataPoint> rotatedPoints = transformedComparisionControlPoints.Select(x => Rotations.RotateXY(cosOfRotationAngle, sinOfRotationAngle, x));
            // The mean offset after rotation becomes the coarse translation shared by the control
            // points and all output point sets.
            double meanDeltaX = Enumerable.Average(rotatedPoints.Zip(transformedReferenceControlPoints, (x, y) => x.X - y.X));
            double meanDeltaY = Enumerable.Average(rotatedPoints.Zip(transformedReferenceControlPoints, (x, y) => x.Y - y.Y));
            double meanDeltaZ = Enumerable.Average(rotatedPoints.Zip(transformedReferenceControlPoints, (x, y) => x.Z - y.Z));

            GeoXYZDataPoint coarseTranslation = new GeoXYZDataPoint(meanDeltaX, meanDeltaY, meanDeltaZ);
            List<GeoXYZDataPoint> translatedPoints = rotatedPoints.Select(x => x.TranslatePoint(coarseTranslation)).ToList();

            // Index 0 always holds the full comparison set, and index 1 holds the matching-count
            // set only when it is supplied. The ElementAt calls further down rely on this order.
            List<List<GeoXYZDataPoint>> pointsToCoarseTransform = new List<List<GeoXYZDataPoint>>(2)
            {
                allComparisonStatics.Select(x => x.XYZ).TransformBy(coarseTranslationMatrixRegToRef).ToList()
            };
            // A null matching-count set is allowed; its aligned output then stays null.
            if (firstMatchingCountComparisonControlPoints != null)
            {
                pointsToCoarseTransform.Add(firstMatchingCountComparisonControlPoints.TransformBy(coarseTranslationMatrixRegToRef).ToList());
            }

            // This is a deferred query, so the rotation and translation run again each time an
            // element is read.
            IEnumerable<IEnumerable<GeoXYZDataPoint>> originalCoarsedPoints = pointsToCoarseTransform.Select(x => x.Select(y => Rotations.RotateXY(cosOfRotationAngle, sinOfRotationAngle, y)).Select(z => z.TranslatePoint(coarseTranslation)));

            // ICP refines only the coarse-aligned control points against the centred reference
            // points. The resulting transformation is then applied to the other point sets.
            ICPOptions icpOptions = new ICPOptions { TransformationEstimation = EstimationType.TransformationSvd };
            ICPResults results;
            if (!DllWrapper.ICP3D(transformedReferenceControlPoints.Select(x => x.X).ToArray(), transformedReferenceControlPoints.Select(x => x.Y).ToArray(), transformedReferenceControlPoints.Select(x => x.Z).ToArray(), translatedPoints.Select(x => x.X).ToArray(), translatedPoints.Select(x => x.Y).ToArray(), translatedPoints.Select(x => x.Z).ToArray(), icpOptions, out results, false))
            {
                errorMessage = s_ICPFailureMessage;
                if (allowCoarseOnly)
                {
                    // In coarse-only mode the outputs receive just the coarse rotation and shift,
                    // mapped back to the reference frame, and the method still returns false with
                    // the ICP message.
                    alignedAllComparisonPoints = originalCoarsedPoints.ElementAt(0).TransformBy(indexTranslationMatrixReference);
                    if (firstMatchingCountComparisonControlPoints != null)
                    {
                        alignedMatchingCountComparisonPoints = originalCoarsedPoints.ElementAt(1).TransformBy(indexTranslationMatrixReference);
                    }
                }
                return false;
            }

            // The order is coarse transform, then ICP transformation, then the reference
            // un-centring. The ICP result is expressed in the centred frame, so changing this
            // order would misplace the points.
            alignedAllComparisonPoints = (originalCoarsedPoints.ElementAt(0)).TransformBy(results.Transformation).TransformBy(indexTranslationMatrixReference);
            if (firstMatchingCountComparisonControlPoints != null)
            {
                alignedMatchingCountComparisonPoints = (originalCoarsedPoints.ElementAt(1)).TransformBy(results.Transformation).TransformBy(indexTranslationMatrixReference);
            }

            // An empty message marks success and is never equal to the ICP failure text.
            errorMessage = "";
            return true;
        }

    }
}
