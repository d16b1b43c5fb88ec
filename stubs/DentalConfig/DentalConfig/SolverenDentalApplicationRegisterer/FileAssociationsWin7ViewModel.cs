// Stand-in for the CAD host's file-association view model of newer Windows (DentalConfig.SolverenDentalApplicationRegisterer.FileAssociationsWin7ViewModel).
using GalaSoft.MvvmLight;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class FileAssociationsWin7ViewModel : ViewModelBase
    {
        public FileAssociationsWin7ViewModel(List<string> extensions, string programGroupName, string executablePath)
        {
            Extensions = extensions;
            ProgramGroupName = programGroupName;
            ExecutablePath = executablePath;
        }

        public List<string> Extensions { get; }

        public string ProgramGroupName { get; }

        public string ExecutablePath { get; }
    }
}
