/*
 * Async view model for minimum-thickness special handling, loaded with a
 * MinThicknessSpecialHandlingModel. It offers option models with one selected and reports the
 * current antagonist intersection value, strong intersections and any processor exception. Events
 * fire around thickness changes and on selection changes. Methods compute intersections, check
 * antagonist intersections and ask whether to cut, warn about a change and apply the selection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.MinThickness;

namespace DentalProcessors.ViewModels.Interface.MinThickness;

public interface IMinThicknessSpecialHandlingViewModel : IGenericAsyncViewModel<MinThicknessSpecialHandlingModel>
{
    bool ApplicableForAnyTooth
    {
        get;
    }
    AsyncAwaitHelperBase AwaitHelper
    {
        get;
    }
    double MinThicknessCurrentAntagonistIntersection
    {
        get;
    }
    IEnumerable<MinThicknessOptionModel> MinThicknessOptions
    {
        get;
    }
    /// <summary>
    /// The only settable await helper here, so a caller can assign a second one.
    /// </summary>
    AsyncAwaitHelperBase OptionalSecondAwaitHelper
    {
        get;
        set;
    }
    ToothProcessorException ProcessorException
    {
        get;
    }

    MinThicknessOptionModel SelectedOption
    {
        get;
        set;
    }
    bool StrongIntersectionsFound
    {
        get;
    }
    bool Loaded
    {
        get;
    }

    event System.EventHandler MinThicknessChanged;
    event System.EventHandler MinThicknessChangedBefore;
    event System.EventHandler SelectedOptionChanged;

    Task CalculateCurrentIntersections();
    /// <summary>
    /// Returns a pair of flags instead of a single result.
    /// </summary>
    Task<(bool, bool)> CheckAntagonistIntersectionsAndAskUserToCut();
    /// <summary>
    /// oldSelection defaults to null and is nullable, so the warning can be shown without a
    /// previous selection.
    /// </summary>
    bool ShowMinThicknessChangeWarningMessageBox(MinThicknessSpecialHandling? oldSelection = null);
    /// <summary>
    /// onlyUpdateConstructionParam defaults to false.
    /// </summary>
    Task<bool> UpdateFromSelection(bool onlyUpdateConstructionParam = false);
    void UpdatePossibleOptions();
}
