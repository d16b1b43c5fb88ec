// Stand-in for the CAD host's DentalData.ArticulatorSettings: articulator geometry.
using DentalBaseDotNet;

namespace DentalData
{
    public class ArticulatorSettings
    {
        public Vec3 ArticulatorPosition { get; set; }

        public Vec3 ArticulationPlaneLegLeft { get; set; }

        public Vec3 ArticulationPlaneLegRight { get; set; }

        public Vec3 ArticulationPlaneIncisalNeedle { get; set; }

        public double ArticulationPlaneIncisalNeedleMarkerLengthY { get; set; }

        public double AnteriorPosteriorDistance { get; set; }

        public double HeightIncisalNeedle { get; set; }
    }
}
