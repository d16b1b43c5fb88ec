/*
 * Extension methods for ILogger. Both BeginScope overloads build a dictionary of string properties
 * from a treatment, an operation id and a use case id, then open a logging scope with it. The
 * Treatment overload converts its argument via AsAITreatment and forwards it. LogItems writes a
 * whole sequence as one multi-line log entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.Utilities;

internal static class LoggerExtensions
{
	/// <summary>
	/// A null treatment forwards null, which leaves only the use case and operation properties.
	/// </summary>
	public static IDisposable? BeginScope(this ILogger logger, Treatment? treatment = null, string? operationId = null, string? useCaseId = null)
	{
		return logger.BeginScope(treatment?.AsAITreatment(), operationId, useCaseId);
	}

	/// <summary>
	/// UseCaseId is always added, falling back to RequestMetadata.Default.UseCaseId when the
	/// argument is null or empty; every other property is added only when it has a value.
	/// </summary>
	public static IDisposable? BeginScope(this ILogger logger, IAITreatment? treatment, string? operationId, string? useCaseId = null)
	{
		var scopeProperties = new Dictionary<string, string>
		{
			["UseCaseId"] = !string.IsNullOrEmpty(useCaseId)
				? useCaseId
				: RequestMetadata.Default.UseCaseId,
		};

		if (treatment is not null)
		{
			if (!string.IsNullOrEmpty(treatment.ProjectId))
			{
				scopeProperties.Add("ProjectId", treatment.ProjectId);
			}

			if (treatment.ProjectGuid.HasValue)
			{
				scopeProperties.Add("ProjectGuid", treatment.ProjectGuid.Value.ToString());
			}

			// The property pattern fails on null as well as on an empty path.
			if (treatment.GetProjectAbsolutePath() is { Length: > 0 } projectDirectory)
			{
				scopeProperties.Add("ProjectDir", projectDirectory);
			}

			if (!string.IsNullOrEmpty(treatment.ImportedOrderId))
			{
				scopeProperties.Add("OrderId", treatment.ImportedOrderId);
			}

			// The scan hash is added only when this application setting is on and the hash is
			// non-empty.
			if (Config.ApplicationSettings.AIDesignLogOriginalScansHash)
			{
				if (treatment.ScanHelper.OriginalFilesHash is { Length: > 0 } originalScansHash)
				{
					scopeProperties.Add("OrigScansHash", originalScansHash);
				}
			}
		}

		if (!string.IsNullOrEmpty(operationId))
		{
			scopeProperties.Add("OperationId", operationId);
		}

		return scopeProperties.Count > 0 ? logger.BeginScope(scopeProperties) : null;
	}

	/// <summary>
	/// When the level is disabled, this returns before items are enumerated or the formatter is
	/// called.
	/// </summary>
	public static void LogItems<T>(this ILogger logger, LogLevel logLevel, IEnumerable<T> items, string? title = null, Func<T, string?>? itemFormatter = null)
	{
		if (!logger.IsEnabled(logLevel))
		{
			return;
		}

		var buffer = new StringBuilder();
		if (!string.IsNullOrEmpty(title))
		{
			buffer.Append(title);
		}

		foreach (var item in items)
		{
			// With title "Files" and items "a", null, "b", the output is "Files", "a", an empty
			// line, then "b". A null item adds no text but still adds a line break.
			if (buffer.Length > 0)
			{
				buffer.AppendLine();
			}

			// When the formatter returns null, the item's own ToString is used instead.
			var itemText = itemFormatter?.Invoke(item) ?? item?.ToString();
			if (!string.IsNullOrEmpty(itemText))
			{
				buffer.Append(itemText);
			}
		}

		logger.Log(logLevel, buffer.ToString());
	}
}
