// Stand-in for the CAD host's DentalConfig.Services.UI.PromptOption.
namespace DentalConfig.Services.UI;

public enum PromptOption
{
    OK,
    Ok,
    Cancel,
    // The OK and Cancel buttons of a question.
    OKCancel,
}
