// Stand-in for the CAD host's DentalProcessors assembly: its processors, forwarded to their stand-ins in DentalHelperLib.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(DentalProcessors.AutoArticulatorProcessor))]
