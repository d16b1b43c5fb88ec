/*
 * Converts between double-valued design parameters and booleans, where NaN means no value. Any
 * positive number is true; zero or a negative number is false. For example, 0.5 gives true, -1
 * gives false, and NaN gives null, or false in the plain bool form.
 */
using System;

namespace DentalProcessorControls.Abutment
{
    internal static class AbutmentUtils
    {
        public static bool ParamValueToBool(double value)
        {
            return !Double.IsNaN(value) && value > 0;
        }

        public static bool? ParamValueToNullableBool(double value)
        {
            return !Double.IsNaN(value) ? new bool?(value > 0) : null;
        }

        public static bool? ParamValueToNullableBool(double? value)
        {
            return value.HasValue ? ParamValueToNullableBool(value.Value) : null;
        }


        /// <summary>
        /// This is the inverse of ParamValueToNullableBool: null becomes NaN, true becomes 1 and
        /// false becomes 0, so values survive a round trip.
        /// </summary>
        public static double NullableBoolParamToDouble(bool? value)
        {
            if (value == null)
                return Double.NaN;
            return (bool) value ? 1 : 0;
        }
    }
}
