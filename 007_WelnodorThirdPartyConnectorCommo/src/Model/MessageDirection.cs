/*
 * Marks a message as incoming or outgoing. Unset, value 0, is what an unassigned field holds.
 */
using System.Xml.Serialization;

using DentalConfig;
using DentalConfig.Utils;

using Welnodor.ThirdPartyConnector.Common.Services;

using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.Model;

public enum MessageDirection {
    // ReSharper disable once UnusedMember.Global
    Unset, //default
    Incoming,
    Outgoing,
};
