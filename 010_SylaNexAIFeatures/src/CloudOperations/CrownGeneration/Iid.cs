/*
 * Wraps one string Id in its own record, so equality compares the Id.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record Iid(string Id);
