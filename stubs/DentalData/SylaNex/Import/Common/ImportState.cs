// Stand-in for the host's state of an import (SylaNex.Import.Common.ImportState).
namespace SylaNex.Import.Common
{
    public enum ImportState
    {
        Done,
        Error,
        Cancelled,
        Fatal
    }
}
