// Stand-in for the CAD host's DentalServices.InterdentalDistance: the distance between two teeth in an ortho setup step.
namespace DentalServices
{
    public class InterdentalDistance
    {
        public int ToothFdi1 { get; set; }

        public int ToothFdi2 { get; set; }

        public double Distance { get; set; }

        public Solveren.Rpc.Exoortho.V1.InterdentalDistanceType DistanceType { get; set; }
    }
}
