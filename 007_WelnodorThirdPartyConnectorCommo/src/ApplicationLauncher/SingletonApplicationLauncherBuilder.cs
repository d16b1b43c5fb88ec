/*
 * Collects launcher settings, applies defaults and builds a SingletonApplicationLauncher. The
 * constructor requires a process name and an executable path. Every setter overwrites or appends
 * state and returns the builder. Build passes this builder's own argument list, not a copy, so
 * arguments added after Build also reach launchers already built.
 */
using System;
using System.Collections.Generic;

using DentalConfig;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

public class SingletonApplicationLauncherBuilder : ISingletonApplicationLauncherBuilder {
    #region Fields and Properties

    private readonly string _applicationPath;
    private readonly List<string> _commandLineArguments = new();
    private readonly string _processName;
    private object _streamDataToStartingApplication;
    /// <summary>
    /// Messages are discarded unless WithLogger supplies a logger.
    /// </summary>
    private ILogger _logger = NullLogger.Instance;
    private string _oldProcessCleanupMutexName = "welnodor.Default.Mutex.OldProcessCleanup";
    private string _traceStr = string.Empty;
    /// <summary>
    /// The trust check is on unless ApplicationSettingsProviderBase.IsInternalBuild is true.
    /// SetCheckIsTrustedAssemblyFile can override it.
    /// </summary>
    private bool _checkIsTrustedAssemblyFile = !ApplicationSettingsProviderBase.IsInternalBuild;

    #endregion Fields and Properties

    #region Constructors and Destructors

    public SingletonApplicationLauncherBuilder(string processName, string applicationPath) {
        // Uses IsNullOrEmpty, so a whitespace-only name or path passes this check.
        if (string.IsNullOrEmpty(processName)) {
            throw new ArgumentException("'processName' must not be null or empty.");
        }

        if (string.IsNullOrEmpty(applicationPath)) {
            throw new ArgumentException("'applicationPath' must not be null or empty.");
        }

        _processName = processName;
        _applicationPath = applicationPath;
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators

    public ISingletonApplicationLauncherBuilder WithLogger(ILogger logger) {
        _logger = logger;
        return this;
    }

    public ISingletonApplicationLauncherBuilder SetCleanupMutexName(string cleanupMutexName) {
        _oldProcessCleanupMutexName = cleanupMutexName;
        return this;
    }

    public ISingletonApplicationLauncherBuilder SetTraceId(string traceId) {
        // Stored as given; the launcher trims the end and appends a single space.
        _traceStr = traceId;
        return this;
    }

    public ISingletonApplicationLauncherBuilder StreamDataToApplicationOnStart(object data) {
        _streamDataToStartingApplication = data;
        return this;
    }

    public ISingletonApplicationLauncherBuilder SetCheckIsTrustedAssemblyFile(bool value) {
        _checkIsTrustedAssemblyFile = value;
        return this;
    }

    public ISingletonApplicationLauncherBuilder AddCommandLineArgument(string commandLineArgument) {
        _commandLineArguments.Add(commandLineArgument);
        return this;
    }

    public ISingletonApplicationLauncherBuilder StartApplicationInTray() {
        // Appended each time it is called, so two calls produce "/Intray" twice.
        _commandLineArguments.Add("/Intray");
        return this;
    }

    public ISingletonApplicationLauncherBuilder StartApplicationInLanguage(string languageId) {
        // For example, "de-DE" gives "/LanguageId=de-DE", and null gives "/LanguageId=". The
        // argument is added once per call.
        var languageCommandLineArgument = "/LanguageId=" + languageId;
        _commandLineArguments.Add(languageCommandLineArgument);
        return this;
    }

    public SingletonApplicationLauncher Build() =>
        new SingletonApplicationLauncher(_logger, _oldProcessCleanupMutexName, _applicationPath, _processName, _traceStr, _commandLineArguments, _streamDataToStartingApplication, _checkIsTrustedAssemblyFile);

    #endregion Public Methods and Operators
}
