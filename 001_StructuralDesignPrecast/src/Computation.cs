namespace StructuralDesign.Precast
{
    using Autodesk.DesignScript.Geometry;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Converts beam distances into normalized parameters from 0 to 1 measured along the full beam
    /// length. Results are returned in ascending order.
    /// </summary>
    public static class Computation
    {
        /// <summary>
        /// Returns list of UV parameters for PrecastBeam's grout tube.
        /// </summary>
        /// <param name="length">The length value is used for computations of UV values along the given length.</param>
        /// <param name="startEndOffset">Grout tubes can be placed a bit off the beam's end.</param>
        /// <param name="maxSpacing">Grout tubes must have maximum spacing of 2m.</param>
        /// <param name="ignoreSpacing">For certain cases we want to ignore the spacing and always use the division number. </param>
        /// <param name="divisionNumber">This is the number of grout tubes that will be created if ignoreSpacing == true.</param>
        public static List<double> PointParameterBasedOnDivision(double length, double startEndOffset = 0, double maxSpacing = 2000, bool ignoreSpacing = false, int divisionNumber = 1)
        {
            Protection.CheckVersion();
            List<double> gta = new List<double>();
            double divisionNumbers;
            double distPerUV;

            // Both offset tubes are placed only when an offset is given. With no offset, no tube
            // is placed at the ends, only between them.
            if (startEndOffset != 0.0)
            {
                var startOffsetUV = startEndOffset / length;
                var endOffsetUV = (length - startEndOffset) / length;

                gta.Add(startOffsetUV);
                gta.Add(endOffsetUV);

                // Reduce the length by the start and end offset.
                length -= 2 * startEndOffset;
            }

            // Rounding the count up keeps every gap at or below maxSpacing. For example, 9000 /
            // 2000 gives 4.5, which becomes 5 gaps of 1800.
            if (length % maxSpacing != 0.0)
                divisionNumbers = Math.Ceiling(length / maxSpacing);
            else
                divisionNumbers = length / maxSpacing;

            if (ignoreSpacing)
                divisionNumbers = divisionNumber;

            distPerUV = length / divisionNumbers;

            // Only interior tubes are added, giving divisionNumbers - 1 of them. Worked example:
            // length 10000, offset 500 gives 0.05, 0.23, 0.41, 0.59, 0.77, 0.95.
            for (int j = 1; j < divisionNumbers; j++)
            {
                // Adding back 2 * startEndOffset restores the original length, so parameters stay
                // relative to the whole beam.
                var result = (startEndOffset + j * distPerUV) / (length + 2 * startEndOffset);

                gta.Add(result);
            }

            gta.Sort();

            return gta;
        }

        /// <summary>
        /// Returns the angle of grout tube rotation at parameter 0.
        /// </summary>
        /// <param name="surface">The surface of the grout tube.</param>
        public static double GroutTubeRotationAngle(Surface surface)
        {
            Protection.CheckVersion();
            var vector = surface.NormalAtParameter(0, 0);

            // Rounding to two decimals makes near-zero Y components count as zero, which yields
            // the 90 degree case.
            var roundVectorY = Math.Round(vector.Y, 2);

            double result = 0;

            if (roundVectorY > 0)
                result = 180;
            else if (roundVectorY == 0)
                result = 90;
            else
                result = 0;

            return result;
        }
    }
}
