/*
 * Pairs a crown error category with its message.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record CrownProposalErrorInformation(
    CrownErrorType ErrorType,
    string ErrorMessage);
