/*
 * Wraps one interdental distance result for display as read-only strings and colours, reading the
 * wrapped value on every property access. Tooth numbers go through the shared tooth formatter, the
 * distance is rounded, and the distance type maps to a translated label and a colour. The static
 * colour lookup can also be called without a wrapper instance, so the same type-to-colour mapping
 * can be reused elsewhere.
 */
using DentalData;
using System.Drawing;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails
{
    public class InterdentalDistanceDecoratorForDisplay
    {
        public readonly DentalServices.InterdentalDistance InterdentalDistance;

        public InterdentalDistanceDecoratorForDisplay(DentalServices.InterdentalDistance interdentalDistance)
        {
            InterdentalDistance = interdentalDistance;
        }

        /// <summary>
        /// Both tooth labels use the same conversion from the stored FDI number, so the pair always
        /// shows in one numbering style.
        /// </summary>
        public string ToothNumber1ForDisplay => Tooth.ConvertToothNumberForDisplay(InterdentalDistance.ToothFdi1);

        public string ToothNumber2ForDisplay => Tooth.ConvertToothNumberForDisplay(InterdentalDistance.ToothFdi2);

        /// <summary>
        /// The value is cast to decimal and rounded to three places with the default banker's
        /// rounding, then formatted with the current culture's separator; e.g. 0.12345 becomes
        /// 0.123, shown as "0,123" under a comma-decimal culture.
        /// </summary>
        public string DistanceForDisplay => Math.Round((decimal)InterdentalDistance.Distance, 3)
            .ToString(System.Globalization.CultureInfo.CurrentCulture);

        public string DistanceTypeForDisplay
        {
            get
            {
                // Each named type has its own translation key; any other enum value falls to the
                // default branch and shows the "Unknown" text.
                switch (InterdentalDistance.DistanceType)
                {
                    case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Collision:
                        return DentalConfig.ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Collision"];
                    case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Space:
                        return DentalConfig.ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Space"];
                    case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Contact:
                        return DentalConfig.ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Contact"];
                    case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Unspecified:
                        return DentalConfig.ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Unspecified"];
                    default:
                        return DentalConfig.ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Unknown"];
                }
            }
        }

        /// <summary>
        /// Static so the colours are shared by every instance and by callers of
        /// GetDistanceTypeColor.
        /// </summary>
        public static readonly System.Drawing.Color DistanceTypeColorCollision = System.Drawing.Color.Orange;

        public static readonly System.Drawing.Color DistanceTypeColorContact = System.Drawing.Color.LightGreen;

        public static readonly System.Drawing.Color DistanceTypeColorSpace = System.Drawing.Color.DeepSkyBlue;

        public static readonly System.Drawing.Color DistanceTypeColorUnspecified = System.Drawing.Color.Gray;

        /// <summary>
        /// Unspecified has no case of its own, so it shares gray with any unrecognised value
        /// through the default branch.
        /// </summary>
        public static System.Drawing.Color GetDistanceTypeColor(Solveren.Rpc.Exoortho.V1.InterdentalDistanceType distanceType)
        {
            switch (distanceType)
            {
                case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Collision:
                    return DistanceTypeColorCollision;
                case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Space:
                    return DistanceTypeColorSpace;
                case Solveren.Rpc.Exoortho.V1.InterdentalDistanceType.Contact:
                    return DistanceTypeColorContact;
                default:
                    return DistanceTypeColorUnspecified;
            }
        }

        public Color DistanceTypeColor => GetDistanceTypeColor(InterdentalDistance.DistanceType);
    }
}
