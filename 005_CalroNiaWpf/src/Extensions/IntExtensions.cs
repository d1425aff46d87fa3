/*
 * Rounds an integer to the nearest multiple of a positive step that must itself be a multiple of
 * ten.
 */
using System;

namespace CalroNia.Wpf.Extensions
{
    public static class IntExtensions
    {
        public static int Round(this int i, int nearest)
        {
            if (nearest <= 0 || nearest % 10 != 0)
                throw new ArgumentOutOfRangeException("nearest", "Must round to a positive multiple of 10");

            // With nearest 10, 47 becomes (47 + 5) / 10 * 10 = 50.
            return (int)Math.Floor((i + 5 * nearest / 10) / (double)nearest) * nearest;
        }
    }
}
