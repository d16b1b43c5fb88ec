namespace DentalConfigControl
{
    /// <summary>
    /// The sender is the config control whose settings were applied or whose edit was canceled.
    /// </summary>
    public delegate void SettingsAppliedHandler(ConfigControl sender);

    public delegate void SettingsEditCanceledHandler(ConfigControl sender);
}
