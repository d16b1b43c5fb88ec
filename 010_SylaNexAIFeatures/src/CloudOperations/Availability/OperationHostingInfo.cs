using System.Collections.Generic;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>Reports what a client host runs.</summary>
/// <param name="Operations">Operation names served</param>
/// <param name="Host">Host the operations run on</param>
internal record OperationHostingInfo(IReadOnlyCollection<string> Operations, RpcHost Host);
