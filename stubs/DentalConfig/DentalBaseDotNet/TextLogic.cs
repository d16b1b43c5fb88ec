// Stand-in for the CAD host's DentalBaseDotNet.TextLogic: the host's localized texts by id, looked up in the translation by the id's name.
using DentalConfig;

namespace DentalBaseDotNet
{
    public static class TextLogic
    {
        public static string Text(TextIDs id) => ConfigBase.Translation[id.ToString()];

        public static string FormatText(TextIDs id, params object[] args) => ConfigBase.Translation.StringFormat(id.ToString(), args);
    }
}
