/*
 * Plain serializable data for one rotation axis: a direction vector and a pivot point in space,
 * plus the lower and upper limits of its angle.
 */
using DentalConfig;
using DentalData;
using System.Xml.Serialization;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice
{
    [global::welnodor.GenerateXmlSerializerInclude]
    public class ProstheticPlaneRegistrationDeviceRotationAxis
    {
        public DentalBaseDotNet.Vec3 DirectionVector { get; set; }
        public DentalBaseDotNet.Vec3 PivotPoint { get; set; }
        public double AngleMinValue { get; set; }
        public double AngleMaxValue { get; set; }
    }
}
