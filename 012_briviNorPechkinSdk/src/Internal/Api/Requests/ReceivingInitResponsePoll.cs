/*
 * Pairs an action configuration with the rooms it covers; a null action throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingInitResponsePoll
    {
        #region Props

        public ActionConfigurationModel Action { get; }
        public List<ReceivingInitResponsePollRoom> Rooms { get; }

        #endregion

        #region Constructors

        public ReceivingInitResponsePoll(ActionConfigurationModel action, List<ReceivingInitResponsePollRoom> rooms)
        {
            Action = action ?? throw new ArgumentException("Action is required.", nameof(action));
            // Nested check: null rooms throw "Rooms is required." and an empty list throws "Rooms
            // must be given.", so Rooms always holds at least one entry.
            Rooms = (rooms != null ? rooms.Count != 0 ? rooms : throw new ArgumentException("Rooms must be given.", nameof(rooms)) : throw new ArgumentException("Rooms is required.", nameof(rooms)));
        }

        #endregion
    }
}
