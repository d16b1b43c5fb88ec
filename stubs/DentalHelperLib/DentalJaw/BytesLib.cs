// Stand-in for the CAD host's DentalJaw.BytesLib: the tooth library key of the session (which construction libraries it uses).
namespace DentalJaw
{
    public class BytesLib
    {
        public bool SinglesUseV1ConstructionLib { get; set; }
        public bool SinglesUseV2ConstructionLib { get; set; }
        public bool SinglesUseV3ConstructionLib { get; set; }
        public bool SinglesUseV4ConstructionLib { get; set; }
        public bool BridgeUseV1ConstructionLib { get; set; }

        public int libraryMode { get; set; }

        public ProcessTypeTagOptions ActiveSpecialConstructionContainerProcessTypeTag { get; set; }

        // The library's loaded teeth of the mode, by source; none are loaded here.
        public void ClearToothlibraryMode(int mode, string source) { }

        // The states P0 and P1 of the library's assignment; the host's assignment defines them.
        public void GeneralPreDefinitionOfP0State(object sender, EventArgs e) { }
        public void GeneralPreDefinitionOfP1State(object sender, EventArgs e) { }
    }
}
