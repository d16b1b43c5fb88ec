/*
 * Holds the polling intervals and optional running timeout for cloud operation watching, with
 * defaults of 5 s, 10 s and 1 min, and builds a configured instance from application settings.
 */
using DentalConfig;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Defines the options for scheduled cloud operation watching.
/// </summary>
class CloudOperationWatcherOptions
{
	public TimeSpan StartingInterval { get; set; } = TimeSpan.FromSeconds(5);
	public TimeSpan RunningInterval { get; set; } = TimeSpan.FromSeconds(10);
	public TimeSpan IdleInterval    { get; set; } = TimeSpan.FromMinutes(1);
	/// <summary>
	/// Null unless set; FromConfiguration always gives it a value.
	/// </summary>
	public TimeSpan? RunningTimeout { get; set; }
	
	/// <summary>
	/// Constructs <see cref="CloudOperationWatcherOptions"/> from the application settings.
	/// </summary>
	public static CloudOperationWatcherOptions FromConfiguration() =>
		new() {
			StartingInterval = TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignStartingOperationWatchIntervalSeconds),
			RunningInterval  = TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignRunningOperationWatchIntervalSeconds),
			IdleInterval     = TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignIdleOperationWatchIntervalSeconds),
			RunningTimeout   = TimeSpan.FromMinutes(Config.ApplicationSettings.AIDesignRunningOperationResumeTimeoutMinutes)
		};
}
