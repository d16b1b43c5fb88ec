// Stand-in for the CAD host's legacy file-association control (DentalConfig.SolverenDentalApplicationRegisterer.AppRegistererControl): Apply writes the associations for the current user.
using UserControl = System.Windows.Controls.UserControl;
using Microsoft.Win32;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class AppRegistererControl : UserControl
    {
        public string ProgramGroupName { get; set; }

        public string ExecutablePath { get; set; }

        public List<string> Extensions { get; set; }

        public bool IsActionsPanelVisible { get; set; }

        public void Apply(bool silent)
        {
            foreach (var extension in Extensions ?? new List<string>())
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\." + extension.TrimStart('.'), "", ProgramGroupName);
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\" + ProgramGroupName + @"\shell\open\command", "", ExecutablePath);
            }
        }
    }
}
