/*
 * Wraps a job with an optional duration estimate, null by default.
 */
using System;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

record CrownGenerationJobResponse(CrownGenerationJob Job, TimeSpan? EstimatedDuration = null);
