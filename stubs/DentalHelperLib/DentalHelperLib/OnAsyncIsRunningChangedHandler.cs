// Stand-in for the CAD host's DentalHelperLib.OnAsyncIsRunningChangedHandler: told when a tool's long operation starts or ends.
namespace DentalHelperLib;

public delegate void OnAsyncIsRunningChangedHandler(object sender, bool isRunning);
