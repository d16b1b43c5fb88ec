// Stand-in for the CAD host's DentalGUIHelper.SolverenExpanderPopup as XAML names it with DentalHelperLib: the type sits in
// DentalConfig (other XAML names it there), this assembly forwards to it.
[assembly: System.Runtime.CompilerServices.TypeForwardedTo(typeof(DentalGUIHelper.SolverenExpanderPopup))]
