/*
 * Builds four reference control points and a comparison survey of them turned 20 degrees
 * counter-clockwise about Z and shifted by (500, -300, 2). It then asks ControlPointAligner to fit
 * the comparison back onto the reference and prints the outcome. The static points are the
 * surveyed copies of the reference plus one extra point, so the printed positions show where the
 * fit moves each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviTor.Revo.DataProcessing;
using GarviTor.Spatial;

namespace GarviTor.Registration.ICP.Example
{
    public static class Program
    {
        /// <summary>
        /// Aligns a turned and shifted copy of a few control points, with one more static point, back onto them.
        /// </summary>
        public static void Main()
        {
            List<GeoXYZDataPoint> reference = new List<GeoXYZDataPoint>
            {
                new GeoXYZDataPoint(1000, 2000, 100),
                new GeoXYZDataPoint(1100, 2050, 102),
                new GeoXYZDataPoint(1050, 2150, 98),
                new GeoXYZDataPoint(950, 2120, 105),
            };
            GeoXYZDataPoint extra = new GeoXYZDataPoint(1080, 2100, 99);

            // The comparison survey is the same ground turned 20 degrees and shifted.
            double cos = Math.Cos(20 * Math.PI / 180);
            double sin = Math.Sin(20 * Math.PI / 180);
            // For (1000, 2000, 100) this gives about (755.65, 1921.41, 102).
            Func<GeoXYZDataPoint, GeoXYZDataPoint> survey = p => new GeoXYZDataPoint(p.X * cos - p.Y * sin + 500, p.X * sin + p.Y * cos - 300, p.Z + 2);
            List<GeoXYZDataPoint> comparison = reference.Select(survey).ToList();
            // Statics go through the same survey map as the comparison, so one fit carries them
            // all, the extra point included.
            List<StaticPoint> statics = reference.Append(extra).Select(p => new StaticPoint { XYZ = survey(p) }).ToList();

            IList<GeoXYZDataPoint> alignedAll = null;
            IList<GeoXYZDataPoint> alignedMatching = null;
            bool aligned = ControlPointAligner.AlignControlPointsAllowingCoarseOnly(statics, reference, comparison, comparison, ref alignedAll, ref alignedMatching, out bool icpFailed, out String errorMessage);

            Console.WriteLine($"Succeeded: {aligned}, ICP failed: {icpFailed}");
            if (errorMessage != "")
                Console.WriteLine($"Error: {errorMessage}");
            // The tests expect alignedAll to be null when alignment fails, so it is checked before
            // printing.
            if (alignedAll != null)
            {
                foreach (GeoXYZDataPoint point in alignedAll)
                    Console.WriteLine($"{point.X:F3} {point.Y:F3} {point.Z:F3}");
            }
        }
    }
}
