// Stand-in for the CAD host's DentalNesting.NestingUserSettings: the user's remembered nesting strategy parameters, kept in an XML file.
using System.IO;
using DentalConfig.Utils;

namespace DentalNesting
{
    public class NestingUserSettings
    {
        public static string StorageFullFileName => Path.Combine(System.AppContext.BaseDirectory, "config", "NestingUserSettings.xml");

        public void SerializeToXml()
        {
            XmlHelper.SerializeToXml(StorageFullFileName, this);
        }

        public static NestingUserSettings DeserializeFromXml()
        {
            return XmlHelper.DeserializeFromXml<NestingUserSettings>(StorageFullFileName).Result;
        }
    }
}
