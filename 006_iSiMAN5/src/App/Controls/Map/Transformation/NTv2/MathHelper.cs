/*
 * Compares doubles with a tolerance instead of exact equality.
 */
using System;

namespace iSiMAN5.App.Controls.Map.Transformation.NTv2
{
    internal static class MathHelper
    {
        private const double EPSILON = 2e-50;

        public static bool AlmostEqual(double a, double b)
        {
            // Equal values return at once; otherwise the allowed gap is EPSILON times one plus the
            // mean of |a| and |b|, so larger numbers get a wider tolerance.
            return (a == b) || Math.Abs(a - b) <= EPSILON * (1 + ((Math.Abs(a) + Math.Abs(b)) / 2));
        }

        public static bool AlmostZero(double a)
        {
            return (a == 0) || Math.Abs(a) <= EPSILON; 
        }
    }
}
