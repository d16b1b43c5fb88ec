/*
 * Turns a semicolon-separated list of name or name=value entries into crown generation feature
 * flags with an enabled, disabled or default status. A malformed entry is reported as an error and
 * sets the caller's string to null through the ref parameter.
 */
using System.Collections.Generic;
using DentalConfig;
using Solveren.Rpc.Ai.Crowngeneration.V2;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal class CrownGenerationFeatureFlagParser
{
	public IEnumerable<CrownGenerationFeatureFlag> Parse(ref string? crownGenerationFeatureFlagString)
	{
		List<CrownGenerationFeatureFlag> featureFlags = [];

		// Null, empty or whitespace input returns an empty list and reports nothing.
		if (!string.IsNullOrWhiteSpace(crownGenerationFeatureFlagString))
		{
			try
			{
				var flags = crownGenerationFeatureFlagString
					.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				foreach (string flag in flags)
				{
					// Example: "a; b=0 ;c=TRUE" yields a Enabled, b Disabled and c Enabled, and
					// "a=" splits to one part, so it also counts as enabled.
					var parts = flag.Split("=", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

					if (parts.Length == 0)
					{
						// empty -> continue
					}
					else if (parts.Length == 1)
					{
						featureFlags.Add(new CrownGenerationFeatureFlag(parts[0], FeatureStatus.Enabled));
					}
					else if (parts.Length == 2)
					{
						FeatureStatus featureStatus;
						// Values are matched without regard to case, and any other value, such as
						// "yes", throws.
						switch (parts[1].ToLowerInvariant())
						{
							case "true":
							case "1":
								featureStatus = FeatureStatus.Enabled;
								break;
							case "false":
							case "0":
								featureStatus = FeatureStatus.Disabled;
								break;
							case "default":
							case "":
								featureStatus = FeatureStatus.Default;
								break;
							default:
								throw new System.Exception("Parsing Error");
						}

						featureFlags.Add(new CrownGenerationFeatureFlag(parts[0], featureStatus));
					}
					else
					{
						// An entry with three or more parts, such as "a=1=2", is a parse error.
						throw new System.Exception("Parsing Error");
					}
				}
			}
			catch (Exception ex)
			{
				ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationFeatureFlagsParsingIssue", ex), false,
					"CloudBackendCrownGenerationFeatureFlags=" + crownGenerationFeatureFlagString);
				// Flags parsed before the bad entry stay in the returned list.
				crownGenerationFeatureFlagString = null;
			}
		}

		return featureFlags;
	}
}
