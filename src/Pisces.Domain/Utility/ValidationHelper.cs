/*
 * Throws an ArgumentException naming the field, both bounds and the value when a comparable value
 * lies outside an inclusive range.
 */
using System;

namespace Pisces.Domain.Utility
{
    /// <summary>
    /// Checks on option values
    /// </summary>
    public static class ValidationHelper
    {
        public static void VerifyRange<T>(T value, T min, T max, string fieldName) where T : IComparable<T>
        {
            // Both bounds are inclusive, so a value equal to min or max passes.
            if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
            {
                throw new ArgumentException(string.Format("{0} must be between {1} and {2}, but was {3}.", fieldName, min, max, value));
            }
        }
    }
}
