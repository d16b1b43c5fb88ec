using DentalBaseDotNet;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    /// <summary>
    /// Treats vectors as equal when their difference is almost zero within 0.0001; a vector with
    /// NaN or Infinity never equals anything, itself included.
    /// </summary>
    public class Vec3Comparer : IEqualityComparer<Vec3>
    {
        /// <inheritdoc />
        public bool Equals(Vec3 lhs, Vec3 rhs)
        {
            // When having NAN or Infinity values we need to return false to never run into invalid ranges. 
            if (lhs.isNaN_Or_Infinity || rhs.isNaN_Or_Infinity)
                return false;

            if ((lhs - rhs).isAlmostZero(0.0001))
                return true;

            return false;
        }

        /// <inheritdoc />
        public int GetHashCode([DisallowNull] Vec3 vec)
        {
            // Tolerance-based equality cannot be bucketed reliably, so all vectors share one hash.
            return 0;
        }
    }
}
