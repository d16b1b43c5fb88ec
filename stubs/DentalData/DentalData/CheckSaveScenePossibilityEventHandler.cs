// Stand-in for the CAD host's save check delegate (DentalData.CheckSaveScenePossibilityEventHandler).
namespace DentalData
{
    public delegate void CheckSaveScenePossibilityEventHandler(object sender, ref string ifNotAllowedReturnNonZeroTranslatedReasonMessage, bool preliminaryCheckWithoutRealAction);
}
