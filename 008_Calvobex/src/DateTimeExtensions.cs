/*
 * Tests whether a time lies within the given number of hours of the current UTC time, in either
 * direction.
 */
using System;

internal static class DateTimeExtensions
{
    internal static Boolean IsWithinHours(this DateTime toCheck, Double hours)
    {
        return (Math.Abs((DateTime.UtcNow - toCheck).TotalHours) <= hours) ? true : false;
    }
}
