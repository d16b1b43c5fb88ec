/*
 * Positional record holding a multi-crown request, case labels, a sequence of feature flags and a
 * DisableCaching boolean.
 */
using System.Collections.Generic;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

record CreateCrownGenerationJobRequest(MultiCrownGenerationRequest Request, CaseLabels CaseLabels,
    IEnumerable<CrownGenerationFeatureFlag> FeatureFlags, bool DisableCaching);
