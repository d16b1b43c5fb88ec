/*
 * Answers per-scene availability queries by gathering them in a batch aggregator, which calls
 * CheckAvailability with groups of items. Each batch sends one request listing the allowed
 * operations and all scenes, then maps each scene's answer back to the item at the same index.
 * Disposing the service disposes the aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.Utilities;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Configurable wrapper around <see cref="OperationsAvailabilityClient"/>
/// </summary>
internal class OperationsAvailabilityService : IAsyncDisposable, IOperationsAvailability
{
   /// <summary>
   /// Groups single status requests into batches and hands each caller the result at its item's
   /// position.
   /// </summary>
   private readonly BatchAggregator<BatchItem, OperationStatusInfo> _availabilityCheckAggregator;
   private readonly ILogger                                         _logger;

   private record BatchItem(string OperationId, string ProjectId, SceneInfo Scene);


   /// <param name="backendAddress">URL of HTTP endpoint serving cloud operations services, exposed by Web Portal</param>
   /// <param name="allowedOperations">List of operations that can be performed by current implementation</param>
   /// <param name="settings">Application configuration, including adjustment parameters </param>
   /// <param name="logger">Logger instance</param>
   public OperationsAvailabilityService(Uri backendAddress, IReadOnlyList<OperationInfo> allowedOperations, ApplicationSettingsDB settings, ILogger logger)
   {
      ArgumentNullException.ThrowIfNull(backendAddress);
      BackendAddress = backendAddress;
      AllowedOperations = allowedOperations;
      // Batch size and delay come from settings, so requests arriving within the delay can share
      // one backend call.
      _availabilityCheckAggregator =
         new BatchAggregator<BatchItem, OperationStatusInfo>(settings.CloudOperationAvailabilityCheck_BatchSize,
                                                             TimeSpan.FromMilliseconds(settings.CloudOperationAvailabilityCheck_BatchDelayMillis),
                                                             CheckAvailability);
      _logger = logger;
   }

   public Uri BackendAddress { get; }

   public IReadOnlyList<OperationInfo> AllowedOperations { get; }

   public Task<OperationStatusInfo?> GetOperationStatus(string operationId, string projectId, SceneInfo sceneInfo, CancellationToken cancellationToken)
   {
      if (BackendAddress is null)
      {
         return Task.FromResult<OperationStatusInfo?>(null);
      }

      // Each caller awaits only its own item's entry in the batch result.
      return _availabilityCheckAggregator.Process(new(operationId, projectId, sceneInfo), cancellationToken);
   }

   private async Task<IReadOnlyList<OperationStatusInfo?>> CheckAvailability(IReadOnlyList<BatchItem> batchItems, CancellationToken cancellationToken)
   {
      // Each batch gets a new use-case id, used both in the log scope and in the request metadata.
      var useCaseId = RequestMetadata.NewUseCaseId();
      using var scope = _logger.BeginScope(useCaseId: useCaseId);
      // The client relays the current portal token and is disposed when the batch finishes.
      using var operationsAvailabilityClient = AuthenticationContext
                                              .WebPortalJwtRelay(BackendAddress, new RequestMetadata(useCaseId))
                                              .CreateRestClient<OperationsAvailabilityClient>();
      var sceneInfos = batchItems.Select(x => x.Scene).ToList();
      _logger.LogItems(LogLevel.Information, batchItems, "checking operations availability:", x => $"{x.OperationId} - ProjectId: {x.ProjectId}");
      var result = await operationsAvailabilityClient.GetAvailableOperations(
         new AvailableOperationsBatchRequest(
            AllowedOperations,
            sceneInfos),
         cancellationToken);
      // A null list also fails this check, because its count compares as null. Throwing here fails
      // the whole batch.
      if (batchItems.Count != result.OperationsPerScene?.Count)
      {
         _logger.LogError("checking OperationsAvailability failed: OperationsPerScene count {OperationsPerSceneCount} doesn't match the number of treatments {TreatmentCount}", result.OperationsPerScene?.Count, batchItems.Count);
         throw new InvalidOperationException("invalid GetAvailableOperations response: OperationsPerScene count mismatch");
      }

      // Pairs each scene's answer with the item at the same index to log its status and cost.
      _logger.LogItems(
         LogLevel.Debug,
         result.OperationsPerScene!.Select((ops, i) => new { ProjectId = batchItems[i].ProjectId, Result = ops.Operations?.SingleOrDefault(x => x.OperationId == batchItems[i].OperationId) }),
         "checking operations availability results:",
         x => $"ProjectId: {x.ProjectId} Operation: {x.Result?.OperationId} - Status: {x.Result?.Status} - Cost: {x.Result?.Cost}");
      // Results keep the order of batchItems, so entry i answers item i.
      var resultStatuses = result.OperationsPerScene!.Select((ops, index) =>
                                                             {
                                                                var operationId = batchItems[index].OperationId;
                                                                // SingleOrDefault throws if the operation id appears
                                                                // twice in one scene. A missing entry gives null,
                                                                // which is logged and returned for that item.
                                                                var availableOps = ops.Operations?.SingleOrDefault(x => x.OperationId == operationId)!;
                                                                if (availableOps is null)
                                                                {
                                                                   _logger.LogWarning("{OperationId} status info is missing in AvailableOperationsResponse", operationId);
                                                                }
                                                                return availableOps;
                                                             })
                                                       .ToList();

      return resultStatuses;
   }

   /// <inheritdoc />
   public ValueTask DisposeAsync()
   {
      // Disposing the aggregator ends batching; the relay clients are already disposed per batch.
      return _availabilityCheckAggregator.DisposeAsync();
   }
}
