using System.Globalization;
using System.Xml.Linq;
using SylaNex.StartButtonPlugin;

namespace SylaNex.StartButtonPlugin.Tests
{
    public class XmlStartButtonPluginOptionsTests
    {
        public enum Placement { Left, Right }

        public class Launch
        {
            public string Program { get; set; }
        }

        private static IStartButtonPluginOptions Options(params XElement[] options) => new XmlStartButtonPluginOptions(options);

        [Fact]
        public void ReadsOptionsOfEachKindWhateverTheCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so "1.5" reads as 1.5 only if parsing does
            // not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var options = Options(new XElement("Scale", "1.5"), new XElement("Title", "Scan"), new XElement("Count", "3"),
                    new XElement("Side", "Right"), new XElement("Limit", "12"), new XElement("Launch", new XElement("Program", "scan.exe")));

                Assert.Equal(1.5, options.GetOption<double>("Scale"));
                Assert.Equal("Scan", options.GetOption<string>("Title"));
                Assert.Equal(3, options.GetOption<int>("Count"));
                Assert.Equal(Placement.Right, options.GetOption<Placement>("Side"));
                // A nullable type is read through its underlying int.
                Assert.Equal(12, options.GetOption<int?>("Limit"));
                // A nested element binds to a class through its child element names.
                Assert.Equal("scan.exe", options.GetOption<Launch>("Launch").Program);
            }
            finally
            {
                // Restored in finally because CurrentCulture belongs to the thread, and later
                // tests on it would otherwise run under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AMissingOrUnnamedOptionThrows()
        {
            var options = Options(new XElement("Count", "3"));

            Assert.Throws<ArgumentException>(() => options.GetOption<int>("Size"));
            // An empty name throws the same ArgumentException as an absent one.
            Assert.Throws<ArgumentException>(() => options.GetOption<int>(""));
        }

        [Fact]
        public void TheFirstOfTwoOptionsWithOneNameCounts()
        {
            // A duplicate name does not throw, and the first element is used.
            Assert.Equal(3, Options(new XElement("Count", "3"), new XElement("Count", "4")).GetOption<int>("Count"));
        }
    }
}
