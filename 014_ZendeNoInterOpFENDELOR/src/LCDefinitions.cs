/*
 * Holds one integer constant, CompiledID, with the value 6.
 */
namespace ZendeNo.InterOp._FENDELOR
{
    public class LCDefinitions
    {
        public const int CompiledID = 6;
    }
}
