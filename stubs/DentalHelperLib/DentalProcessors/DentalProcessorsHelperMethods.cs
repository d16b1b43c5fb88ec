// Stand-in for the CAD host's DentalProcessors.DentalProcessorsHelperMethods: helpers of the processors (the message box only here).
using System.Windows;
using DentalConfig;

namespace DentalProcessors
{
    public static class DentalProcessorsHelperMethods
    {
        public static MessageBoxResult ShowMBox(string text, string caption, MessageBoxButton button) => SolverenMessageBox.Show(text, caption, button);
    }
}
