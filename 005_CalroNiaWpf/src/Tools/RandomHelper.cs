/*
 * Static helpers that draw strings of letters and digits, integers and opaque colors from one
 * shared Random instance.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace CalroNia.Wpf.Tools {
    public static class RandomHelper {
        private static readonly Random _random = new Random();

        public static string RandomString(int length) {
            const string random = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

            return new string(Enumerable.Repeat(random, length).Select(s =>
                s[_random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// The upper bound is exclusive, so int.MaxValue itself is never returned; a min above max
        /// throws.
        /// </summary>
        public static int RandomInteger(int min = int.MinValue, int max = int.MaxValue) =>
            _random.Next(min, max);

        public static Color RandomColor() => Color.FromRgb((byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256));
    }
}
