// Stand-in for the CAD host's import log (DentalConfig.Customlogger): collects the lines it is given.
using System.Text;

namespace DentalConfig
{
    public class Customlogger
    {
        private readonly StringBuilder _lines = new StringBuilder();

        public void AppendLine(string line) => _lines.AppendLine(line);

        public override string ToString() => _lines.ToString();
    }
}
