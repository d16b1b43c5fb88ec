// Stand-in for the CAD host's DentalServices.Remote.RemoteBoneSenseFilterService, the cloud service that hands out the
// automatic bone segmentation models. No cloud service is reachable here: it is offline and hands out no model.
namespace DentalServices.Remote;

public static class RemoteBoneSenseFilterService
{
    public static bool RequiredCloudServiceIsOnline { get; set; }

    public static bool GetRequiredCloudServiceIsOnline() => RequiredCloudServiceIsOnline;

    public static Task<List<ReadOnlyMemory<byte>>> LoadRemoteModel(string caller, CancellationToken cancellationToken)
        => Task.FromResult(new List<ReadOnlyMemory<byte>>());
}
