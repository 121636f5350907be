/*
 * Checks ControlPointAligner against comparison surveys made from known reference points by a
 * known turn, tilt and shift, so the expected aligned positions are the reference points
 * themselves. Each test builds comparison and static points with Move, runs one of the two
 * aligners through its ref outputs, and checks every output coordinate with AssertLands. The cases
 * cover a full fit with a tilt, a two-pair survey where only the coarse fit can succeed, rejected
 * input, a null matching set, and a turn across the 0/360 bearing wrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviTor.Revo.DataProcessing;
using GarviTor.Spatial;
using Xunit;

namespace GarviTor.Registration.ICP.Tests
{
    public class ControlPointAlignerTests
    {
        /// <summary>
        /// Both entry points are expected to report this same text whenever the fine fit fails.
        /// </summary>
        private const String s_ICPFailureMessage = "ICP fine registration did not converge.";

        /// <summary>
        /// Tests take prefixes of this list with Take, so its order sets which points each case
        /// uses.
        /// </summary>
        private static readonly List<GeoXYZDataPoint> s_Reference = new List<GeoXYZDataPoint>
        {
            new GeoXYZDataPoint(1000, 2000, 100),
            new GeoXYZDataPoint(1100, 2050, 102),
            new GeoXYZDataPoint(1050, 2150, 98),
            new GeoXYZDataPoint(950, 2120, 105),
            new GeoXYZDataPoint(1020, 1940, 101),
        };

        // Not a control point, so it is moved only by the fit found from the others.
        private static readonly GeoXYZDataPoint s_Static = new GeoXYZDataPoint(1080, 2100, 99);

        /// <summary>
        /// Turns a point about X, then counter-clockwise about Z, then shifts it by (500, -300, 2).
        /// </summary>
        private static GeoXYZDataPoint Move(GeoXYZDataPoint point, double zDegrees, double xDegrees)
        {
            double z = zDegrees * Math.PI / 180;
            // The X tilt is applied first, in the YZ plane, and the Z turn then acts on the tilted
            // Y.
            double x = xDegrees * Math.PI / 180;
            double tiltedY = point.Y * Math.Cos(x) - point.Z * Math.Sin(x);
            double tiltedZ = point.Y * Math.Sin(x) + point.Z * Math.Cos(x);
            // With 30 and 0 degrees the tilt leaves Y and Z as they are, and (1000, 2000, 100)
            // goes to about (366.03, 1932.05, 102).
            return new GeoXYZDataPoint(point.X * Math.Cos(z) - tiltedY * Math.Sin(z) + 500, point.X * Math.Sin(z) + tiltedY * Math.Cos(z) - 300, tiltedZ + 2);
        }

        private static IList<StaticPoint> Statics(IEnumerable<GeoXYZDataPoint> points)
        {
            return points.Select(p => new StaticPoint { XYZ = p }).ToList();
        }

        private static void AssertLands(IEnumerable<GeoXYZDataPoint> expected, IList<GeoXYZDataPoint> actual)
        {
            // Zip stops at the shorter list, so the counts are checked first to stop a short
            // output from passing.
            Assert.Equal(expected.Count(), actual.Count);
            // Pairs are taken by position, so outputs must come back in the same order as their
            // inputs.
            foreach ((GeoXYZDataPoint expectedPoint, GeoXYZDataPoint actualPoint) in expected.Zip(actual))
            {
                Assert.Equal(expectedPoint.X, actualPoint.X, 1e-6);
                Assert.Equal(expectedPoint.Y, actualPoint.Y, 1e-6);
                Assert.Equal(expectedPoint.Z, actualPoint.Z, 1e-6);
            }
        }

        [Fact]
        public void AlignControlPoints_TurnedTiltedAndShifted_LandsOnReference()
        {
            // The 2 degree tilt about X is left by the XY coarse fit; only the fine ICP fit removes it.
            List<GeoXYZDataPoint> comparison = s_Reference.Select(p => Move(p, 30, 2)).ToList();
            List<GeoXYZDataPoint> expectedStatics = s_Reference.Append(s_Static).ToList();
            IList<GeoXYZDataPoint> alignedAll = null;
            IList<GeoXYZDataPoint> alignedMatching = null;

            // The statics are moved by the same Move call as the comparison, so a correct fit puts
            // them back on expectedStatics, in order.
            bool aligned = ControlPointAligner.AlignControlPoints(Statics(expectedStatics.Select(p => Move(p, 30, 2))), s_Reference, comparison, comparison, ref alignedAll, ref alignedMatching, out String errorMessage);

            Assert.True(aligned);
            Assert.Equal("", errorMessage);
            AssertLands(expectedStatics, alignedAll);
            // alignedMatching is built from the fourth argument, here the comparison, so it should
            // land on the reference.
            AssertLands(s_Reference, alignedMatching);
        }

        [Fact]
        public void AlignControlPointsAllowingCoarseOnly_TwoPairs_SucceedsWithCoarseFit()
        {
            // Only two pairs are given, and the test expects the fine fit to fail while the coarse
            // fit still places every point.
            List<GeoXYZDataPoint> reference = s_Reference.Take(2).ToList();
            // No tilt is applied, since the coarse fit works in XY and could not remove one.
            List<GeoXYZDataPoint> comparison = reference.Select(p => Move(p, 30, 0)).ToList();
            IList<StaticPoint> statics = Statics(reference.Append(s_Static).Select(p => Move(p, 30, 0)));
            IList<GeoXYZDataPoint> alignedAll = null;
            IList<GeoXYZDataPoint> alignedMatching = null;

            bool aligned = ControlPointAligner.AlignControlPointsAllowingCoarseOnly(statics, reference, comparison, comparison, ref alignedAll, ref alignedMatching, out bool icpFailed, out String errorMessage);

            Assert.True(aligned);
            // Success and an ICP failure are reported together, with the failure text still set.
            Assert.True(icpFailed);
            Assert.Equal(s_ICPFailureMessage, errorMessage);
            AssertLands(reference.Append(s_Static), alignedAll);
            AssertLands(reference, alignedMatching);

            // The strict entry point rejects the same input and resets alignedAll to null,
            // although the call above had filled it.
            Assert.False(ControlPointAligner.AlignControlPoints(statics, reference, comparison, comparison, ref alignedAll, ref alignedMatching, out errorMessage));
            Assert.Equal(s_ICPFailureMessage, errorMessage);
            Assert.Null(alignedAll);
        }

        /// <summary>
        /// Each row gives the counts taken for statics, reference and comparison: no statics, no
        /// reference, and two reference against one comparison.
        /// </summary>
        [Theory]
        [InlineData(0, 2, 2, "No comparison points to align.")]
        [InlineData(1, 0, 2, "No matched points to use for alignment.")]
        [InlineData(1, 2, 1, "Number of matched points do not match.")]
        public void AlignControlPointsAllowingCoarseOnly_BadInput_FailsWithMessageAndNullOutputs(int staticCount, int referenceCount, int comparisonCount, String message)
        {
            // The outputs start as non-null lists, so Assert.Null shows the aligner writes null
            // into them on rejection.
            IList<GeoXYZDataPoint> alignedAll = new List<GeoXYZDataPoint>();
            IList<GeoXYZDataPoint> alignedMatching = new List<GeoXYZDataPoint>();

            bool aligned = ControlPointAligner.AlignControlPointsAllowingCoarseOnly(Statics(s_Reference.Take(staticCount)), s_Reference.Take(referenceCount).ToList(), s_Reference.Take(comparisonCount).ToList(), s_Reference, ref alignedAll, ref alignedMatching, out bool icpFailed, out String errorMessage);

            Assert.False(aligned);
            // Rejected input is expected to leave icpFailed false.
            Assert.False(icpFailed);
            Assert.Equal(message, errorMessage);
            Assert.Null(alignedAll);
            Assert.Null(alignedMatching);
        }

        [Fact]
        public void AlignControlPoints_NoMatchingCountSet_LeavesThatOutputNull()
        {
            List<GeoXYZDataPoint> comparison = s_Reference.Select(p => Move(p, 30, 0)).ToList();
            IList<GeoXYZDataPoint> alignedAll = null;
            IList<GeoXYZDataPoint> alignedMatching = null;

            // With a null fourth argument, alignedMatching is expected to stay null, while the
            // statics, being the comparison itself, land on the reference.
            Assert.True(ControlPointAligner.AlignControlPoints(Statics(comparison), s_Reference, comparison, null, ref alignedAll, ref alignedMatching, out String errorMessage));
            AssertLands(s_Reference, alignedAll);
            Assert.Null(alignedMatching);
        }

        [Fact]
        public void AlignControlPointsAllowingCoarseOnly_TurnAcrossNorth_AveragesAcrossTheWrap()
        {
            // Centred, these bearings are about 5.7 and 185.7 degrees; a 10 degree turn takes the
            // first past north, so the angle differences are 350 and -10.
            List<GeoXYZDataPoint> reference = new List<GeoXYZDataPoint> { new GeoXYZDataPoint(1001, 2010, 100), new GeoXYZDataPoint(999, 1990, 100) };
            // A plain mean of 350 and -10 is 170, so landing on the reference needs those
            // differences averaged across the wrap.
            List<GeoXYZDataPoint> comparison = reference.Select(p => Move(p, 10, 0)).ToList();
            IList<GeoXYZDataPoint> alignedAll = null;
            IList<GeoXYZDataPoint> alignedMatching = null;

            Assert.True(ControlPointAligner.AlignControlPointsAllowingCoarseOnly(Statics(comparison), reference, comparison, comparison, ref alignedAll, ref alignedMatching, out bool icpFailed, out String errorMessage));
            // As with any two-pair survey here, the fine fit is expected to fail, so the result
            // rests on the coarse turn alone.
            Assert.True(icpFailed);
            AssertLands(reference, alignedAll);
        }
    }
}
