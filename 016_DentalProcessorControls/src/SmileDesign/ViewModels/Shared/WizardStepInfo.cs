using System;

namespace DentalProcessorControls.SmileDesign.ViewModels.Shared
{
/// <summary>
/// Represents a single wizard step instance.
/// Holds the step's type name, display name,
/// and an optional debug window type name.
/// </summary>
public class WizardStepInfo : IDisposable
{
private object _instance;
private object _debugInstance;

/// <summary>
/// Gets or sets the fully qualified type name of the wizard step.
/// </summary>
public string FullTypeName { get; set; }

/// <summary>
/// Gets the short type name for application statistics tracking.
/// Removes namespace prefixes and common suffixes to produce
/// a concise name.
/// </summary>
public string ShortTypeNameForStatistics
{
get
{
string s = FullTypeName;

if (string.IsNullOrEmpty(s))
{
return s;
}

// Remove common namespace prefix
s = s.Replace("DentalProcessorControls", "");
// Order matters: "ViewModels" must go before "ViewModel", or a stray "s" is left.
s = s.Replace(".SmileDesign.", "");
s = s.Replace("ViewModels", "");
s = s.Replace("ViewModel", "");
s = s.Replace("InternalSteps", "");

// Replace dots with underscores for cleaner tracking tags
s = s.Replace(".", "_");

// Clean up double underscores and trim
s = s.Replace("__", "_");

// Example: "DentalProcessorControls.SmileDesign.ViewModels.InternalSteps.FooStepViewModel" becomes
// "..FooStep", then "__FooStep", then "_FooStep", then "FooStep".
s = s.Trim(new char[] { '_', ' ' });

return s;
}
}

/// <summary>
/// Gets or sets the display name shown to the user.
/// </summary>
public string DisplayName { get; set; }

/// <summary>
/// Gets or sets the fully qualified type name of the optional
/// debug window associated with this step.
/// Null if no debug window exists for this step.
/// </summary>
public string DebugWindowFullTypeName { get; set; }

/// <summary>
/// Gets or sets whether lazy instantiation is enabled for this step.
/// When true, the step is created on-demand rather than
/// pre-created during construction.
/// </summary>
public bool IsLazyInstantiationEnabled { get; set; }

/// <summary>
/// Initializes a new instance of <see cref="WizardStepInfo"/>.
/// </summary>
/// <param name="fullTypeName">Fully qualified type name of the step.</param>
/// <param name="displayName">User-visible display name.</param>
/// <param name="debugWindowFullTypeName">Optional fully qualified type name of the debug window.</param>
/// <param name="isLazyInstantiationEnabled">Whether to defer instantiation until first use.</param>
public WizardStepInfo(string fullTypeName, string displayName, string debugWindowFullTypeName = null, bool isLazyInstantiationEnabled = false)
{
FullTypeName = fullTypeName;
DisplayName = displayName;
DebugWindowFullTypeName = debugWindowFullTypeName;
IsLazyInstantiationEnabled = isLazyInstantiationEnabled;

if (IsLazyInstantiationEnabled == false)
{
_instance = CreateInstance();
}
}

/// <summary>
/// Gets the instance of this wizard step, creating it on-demand
/// if it has not yet been created.
/// </summary>
/// <returns>The wizard step instance, or null if creation fails.</returns>
public object GetInstance()
{
// A failed creation leaves null, so every later call retries it.
if (_instance == null)
{
_instance = CreateInstance();
}

return _instance;
}

/// <summary>
/// Gets the debug window instance for this step,
/// creating it on-demand if it has not been created yet.
/// </summary>
/// <returns>The debug window instance, or null if no debug window is configured.</returns>
public object GetDebugInstance()
{
if (_debugInstance == null)
{
_debugInstance = CreateDebugInstance();
}

return _debugInstance;
}

/// <summary>
/// Disposes the step instance if it implements <see cref="IDisposable"/>.
/// </summary>
public void Dispose()
{
// Only the step instance is disposed; the debug window is just released. A later GetInstance
// creates a new step.
IDisposable disposable = _instance as IDisposable;

if (disposable != null)
{
disposable.Dispose();
}

_instance = null;
_debugInstance = null;
}

/// <summary>
/// Creates a new instance of the wizard step using its FullTypeName via reflection.
/// </summary>
/// <returns>A new instance of the step, or null if creation fails.</returns>
private object CreateInstance()
{
try
{
// A null or unresolvable type name ends in an exception here, which the catch turns into null.
return Activator.CreateInstance(Type.GetType(FullTypeName));
}
catch (Exception)
{
return null;
}
}

/// <summary>
/// Creates a debug window instance for this step using DebugWindowFullTypeName via reflection.
/// The step instance is assigned as the data context of the new debug window.
/// </summary>
/// <returns>A new instance of the debug window, or null if creation fails.</returns>
private object CreateDebugInstance()
{
if (string.IsNullOrEmpty(DebugWindowFullTypeName))
{
return null;
}

try
{
// A type that is not a FrameworkElement fails the cast and also yields null.
var debugVM = (System.Windows.FrameworkElement)Activator.CreateInstance(Type.GetType(DebugWindowFullTypeName));

// The window receives the step instance as it is at this moment; this method never creates the
// step, so a lazy step that has not been fetched gives the window a null data context.
debugVM.DataContext = _instance;

return debugVM;
}
catch (Exception)
{
return null;
}
}

/// <summary>
/// Returns the display name or full type name as fallback.
/// </summary>
public override string ToString()
{
return DisplayName ?? FullTypeName;
}
}
}
