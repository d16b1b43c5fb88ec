// Stand-in for the CAD host's DentalData.ArticulatorSettingsXML, the articulators of the library's articulator settings file and the last used settings of each articulator (read by the host from its settings files; empty here).
namespace DentalData
{
    public class ArticulatorSettingsXML
    {
        // An articulator of the library as the model lists show it.
        public class Articulator
        {
            public string FolderName { get; set; }
            public string DisplayInformation { get; set; }
        }

        // The last set values of one articulator type.
        public class articulator
        {
            public string type { get; set; }
            public float incisalHeight { get; set; }
            public bool incisalHeightExpressedInIncisalNeedleScaleUnit { get; set; }
        }

        // The stored settings: the last set values of each articulator type.
        public class AS
        {
            public List<articulator> articulatorlist { get; set; } = new();
        }

        // The mapping of articulator folder names (keys) to articulator types (values).
        public class AM
        {
            public Dictionary<string, string> Articulators { get; set; } = new();
        }

        public AS solverenAS { get; set; } = new();
        public AM solverenAM { get; set; } = new();

        public List<Articulator> ArticulatorList { get; } = new();

        // The value of the key in the mapping; null when it has none.
        public string GetValueByKey(Dictionary<string, string> map, string key)
            => map != null && key != null && map.TryGetValue(key, out var value) ? value : null;

        // The listed articulator of the folder; null when none is listed.
        public Articulator GetArticulatorByKey(string folderName)
            => ArticulatorList.FirstOrDefault(a => string.Equals(a.FolderName, folderName, StringComparison.OrdinalIgnoreCase));
    }
}
