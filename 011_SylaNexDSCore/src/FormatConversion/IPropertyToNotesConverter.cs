/*
 * Declares a converter that turns one service property value into zero or more note results for
 * given teeth.
 */
using System.Collections.Generic;

namespace SylaNex.DSCore.FormatConversion
{
    public interface IPropertyToNotesConverter
    {
        List<AddToNotesResult> Convert(string serviceName, string propertyName, object value, AddToNotesAttribute attribute, List<int> affectedTeeth);
    }
}
