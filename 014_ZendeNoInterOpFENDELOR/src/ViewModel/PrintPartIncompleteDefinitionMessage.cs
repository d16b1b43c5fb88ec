/*
 * Carries no data. It is sent when selecting a part is refused because its definition is
 * incomplete.
 */
using GalaSoft.MvvmLight.Messaging;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
    public class PrintPartIncompleteDefinitionMessage : MessageBase
    {
    }
}
