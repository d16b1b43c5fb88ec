/*
 * Accepts one case state message and reports the outcome as a DentalConfig.OpResult.
 */
using Welnodor.ThirdPartyConnector.Common.Model;

namespace Welnodor.ThirdPartyConnector.Common.Services;

public interface ICaseStateMessageHandler {
    DentalConfig.OpResult AddCaseStateMessage(CaseStateMessageInfo caseStateMessage);
}
