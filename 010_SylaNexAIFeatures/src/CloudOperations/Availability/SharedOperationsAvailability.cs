/*
 * Creates a single availability service on first request and shares it among callers, using a
 * one-slot semaphore so only one caller creates it at a time. After disposal GetAsync returns
 * null, and DisposeAsync disposes the created service once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.Utilities;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

internal sealed class SharedOperationsAvailability : IAsyncDisposable
{
   private            IAIDesignProvider   provider;
   /// <summary>
   /// The one-slot semaphore orders creation, reads and disposal of _availability.
   /// </summary>
   private readonly   SemaphoreSlim       _guard;
   private            IOperationsAvailability? _availability;
   private            bool              _disposed;
   
   public SharedOperationsAvailability( IAIDesignProvider provider  )
   {
      this.provider = provider;
      _guard = new SemaphoreSlim(1, 1);
   }

   /// <summary>
   /// Retrieves the shared availability service instance.
   /// </summary>
   public async Task<IOperationsAvailability?> GetAsync(CancellationToken cancellationToken)
   {
      await _guard.WaitAsync(cancellationToken).ConfigureAwait(false);
      try
      {
         if (_disposed)
         {
            return null;
         }

         if (_availability is not null)
         {
            return _availability;
         }

         // Creation runs while holding the semaphore, so concurrent callers wait and reuse the
         // result. If creation throws, the field stays unset and the next call tries again.
         var operationsAvailabilityResult = await provider.CreateOperationsAvailability(cancellationToken).ConfigureAwait(false);
         _availability = operationsAvailabilityResult.Service;
         return _availability;
      }
      finally
      {
         _guard.Release();
      }
   }

   public async ValueTask DisposeAsync()
   {
      // Waits without a cancellation token, so disposal always gets the semaphore.
      await _guard.WaitAsync().ConfigureAwait(false);
      IOperationsAvailability? preview;
      try
      {
         if (_disposed)
         {
            return;
         }

         _disposed = true;
         preview = _availability;
         _availability = null;
      }
      finally
      {
         _guard.Release();
      }

      // The service is disposed after the semaphore is released, and a repeat call returns early
      // because _disposed is already set.
      if (preview is not null)
      {
         await preview.DisposeAsync().ConfigureAwait(false);
      }
   }
}
