// Stand-in for the CAD host's surgical guide design information (which base mesh of a jaw is shown).
namespace DentalData
{
    public class GuideDesignInformation
    {
        public Dictionary<JawType, bool> BaseMeshShown { get; } = new Dictionary<JawType, bool>();

        public void ShowHideBaseMeshForJaw(JawType jawType, bool show, bool enforceDraw)
        {
            BaseMeshShown[jawType] = show;
        }
    }
}
