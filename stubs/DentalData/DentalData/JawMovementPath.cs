// Stand-in for the CAD host's DentalData.JawMovementPath, one recorded movement of a jaw: per step the pose of the lower and upper jaw.
using DentalBaseDotNet;

namespace DentalData
{
    public class JawMovementPath
    {
        public class Step
        {
            public Matrix4 Lower { get; set; } = Matrix4.Identity;
            public Matrix4 Upper { get; set; } = Matrix4.Identity;
        }

        public string Name { get; set; }
        public string PositionName { get; set; }
        public JawMovementData JawMovementData { get; set; }
        public List<Step> Steps { get; } = new();
        public Dictionary<string, Vec3> TrackedPointsLower { get; set; }
        public Dictionary<string, Vec3> TrackedPointsUpper { get; set; }

        // The pose of a step; with the registration, in scan coordinates.
        public Matrix4 GetTransformationAbsolute(int step, bool lowerJaw, bool withRegistration)
        {
            var pose = lowerJaw ? Steps[step].Lower : Steps[step].Upper;
            var registration = JawMovementData?.RegistrationToScanMatrix ?? Matrix4.Identity;
            return withRegistration && !registration.isZero ? registration * pose * registration.Inverse() : pose;
        }

        // The movement from the previous step to this one.
        public Matrix4 GetTransformationRelative(int step, bool lowerJaw, bool withRegistration)
        {
            var current = GetTransformationAbsolute(step, lowerJaw, withRegistration);
            return step == 0 ? current : current * GetTransformationAbsolute(step - 1, lowerJaw, withRegistration).Inverse();
        }

        public string TranslateTrackPointNameForViewer(string trackPointName) => trackPointName;
    }
}
