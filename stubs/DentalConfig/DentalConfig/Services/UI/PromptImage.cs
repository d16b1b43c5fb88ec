// Stand-in for the CAD host's DentalConfig.Services.UI.PromptImage.
namespace DentalConfig.Services.UI;

public enum PromptImage
{
    Error,
    Exclamation,
    Information,
    Question,
    Warning,
    PromptImageWarning = Warning,
    PromptImageInformation = Information,
    RotateRealRestore,
    Success,
}
