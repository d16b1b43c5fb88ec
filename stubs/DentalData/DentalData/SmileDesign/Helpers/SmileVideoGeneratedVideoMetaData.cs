// Stand-in for the host's record of one generated smile video (its link and creation time), with its entry in the HTML video list.
using System.Xml.Linq;

namespace DentalData.SmileDesign.Helpers
{
    public class SmileVideoGeneratedVideoMetaData
    {
        public DateTime TimeStamp { get; set; }

        public string Url { get; set; }

        public XElement CreateHtmlXElement() =>
            new XElement("div", new XElement("h2", TimeStamp.ToString("yyyy-MM-dd-HH:mm:ss")), new XElement("a", new XAttribute("href", Url), Url));
    }
}
