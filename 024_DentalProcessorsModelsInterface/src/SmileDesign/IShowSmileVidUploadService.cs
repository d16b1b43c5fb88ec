namespace DentalProcessors.Models.Interface.SmileDesign;

/// <summary>
/// For a check without any dialog, see ISmileVidConfigService.SmileVideoUploadCouldBePossible.
/// </summary>
public interface IShowSmileVidUploadService
{
    /// <summary>
    /// Checks whether the SmileVid upload could be possible at this point.<br/>
    /// If yes, shows the upload dialog.
    /// </summary>
    /// <param name="jaw">Lower or upper jaw.</param>
    /// <returns>True If the upload process could be possible at this point.</returns>
    bool ShowSmileVidUpload(IJaw jaw);
}
