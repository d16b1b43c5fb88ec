/*
 * Wraps the scope provider handed to log4net event enrichment so that repeated scope labels are
 * dropped. During one enumeration, each string-dictionary scope is copied. Any key/value pair
 * already seen in an earlier scope is removed from the copy before the base enrichment receives
 * it. Scopes of any other type pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.Utilities;

internal class DeduplicatingLog4NetLoggingEventFactory : Log4NetLoggingEventFactory
{
    protected override void EnrichWithScopes( log4net.Core.LoggingEvent loggingEvent, IExternalScopeProvider scopeProvider )
    {
        base.EnrichWithScopes( loggingEvent, new DeduplicatingScopeProvider( scopeProvider ) );
    }

    private class DeduplicatingScopeProvider( IExternalScopeProvider provider ) : IExternalScopeProvider
    {
        IExternalScopeProvider _provider = provider;

        public void ForEachScope<TState>( Action<object?, TState> callback, TState state )
        {
            // Maps each key to the values already emitted for it. It is created fresh on each
            // call, so labels are deduplicated within one logging event only.
            var enriched = new Dictionary<string, HashSet<string>>();
            _provider.ForEachScope<TState>( ( scope, loggingEvent ) =>
            {
                if( scope is IDictionary<string, string> sharedScope )
                {
                    // Working on a copy leaves the provider's dictionary unchanged for other
                    // events.
                    var dictScope = new Dictionary<string, string>( sharedScope );
                    scope = dictScope;
                    // The keys are read from the shared dictionary, so entries can be removed from the copy inside the loop.
                    foreach( var key in sharedScope.Keys )
                    {
                        if( !enriched.TryGetValue( key, out HashSet<string>? exisingHashSet ) )
                        {
                            exisingHashSet = [];
                            enriched.Add( key, exisingHashSet );
                        }

                        // Scopes {Case=1} then {Case=1, Step=2} hand the callback {Case=1} and
                        // {Step=2}. A later {Case=3} is kept, because only identical key/value
                        // pairs are removed.
                        if( exisingHashSet.Contains( dictScope[key] ) )
                        {
                            // This changes only the local copy of the dictionary handed over by the provider.
                            dictScope.Remove( key ); // an identical label is already attached. Remove duplicate.
                        }
                        else
                        {
                            exisingHashSet.Add( dictScope[key] );
                        }
                    }
                }
                callback( scope, loggingEvent );
            }, state );
        }

        public IDisposable Push( object? state )
        {
            // The wrapper only reads scopes for enrichment; pushing new scopes through it is
            // rejected.
            throw new NotSupportedException();
        }
    }
}
