// Stand-in join of two host versions of MultiMessageBox.Show(message, buttons): one returned the chosen button's index,
// the other the message box answer; this result converts to either.
using System.Windows;

namespace DentalConfig
{
    public readonly struct MultiMessageBoxResult
    {
        private readonly int _index;
        private readonly MessageBoxResult _answer;

        public MultiMessageBoxResult(int index, MessageBoxResult answer)
        {
            _index = index;
            _answer = answer;
        }

        public static implicit operator int(MultiMessageBoxResult result) => result._index;

        public static implicit operator MessageBoxResult(MultiMessageBoxResult result) => result._answer;
    }
}
