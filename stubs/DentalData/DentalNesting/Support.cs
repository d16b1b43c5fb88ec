// Stand-in for the CAD host's DentalNesting.Support: one sprue of a nesting with its disconnect parameters.
namespace DentalNesting
{
    public class Support : DentalBaseDotNet.ViewerObject
    {
        public Support()
        {
        }

        // A sprue from a point on the reconstruction to a point on the blank (the host builds its mesh).
        public Support(Nesting nesting, DentalBaseDotNet.ViewerObject fromReconstruction, DentalBaseDotNet.Vec3 startPoint, DentalBaseDotNet.ViewerObject toReconstruction, DentalBaseDotNet.Vec3 endPoint, double diameter, bool applyEndPosOffsetForRotation = false, DentalBaseDotNet.ViewerObject supportShapeForTypeOnEndPoint = null)
        {
            FromReconstruction = fromReconstruction;
            ToReconstruction = toReconstruction;
        }

        public DentalBaseDotNet.ViewerObject FromReconstruction { get; set; }

        public DentalBaseDotNet.ViewerObject ToReconstruction { get; set; }

        public void DisconnectAfterMillingSetFromNestingSettings(bool set, bool userDefined)
        {
            DisconnectParamsWhereDefinedByUser = userDefined;
        }

        // The host rebuilds the sprue's mesh; nothing is built here.
        public void Update(bool forceUpdate = false) { }

        public void DisconnectParamsWhereDefinedByUserMark() => DisconnectParamsWhereDefinedByUser = true;

        public bool DisconnectParamsWhereDefinedByUser { get; set; }

        public DisconnectAfterMillingType DisconnectAfterMillingType { get; set; }

        public double DisconnectAfterMillingPercentage { get; set; } = double.NaN;
    }
}
