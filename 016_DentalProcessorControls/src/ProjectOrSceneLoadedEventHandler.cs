namespace DentalProcessorControls
{
    /// <summary>
    /// Diese delegate funktion wird aufgerufen falls ein Projekt geladen wird.
    /// </summary>
    /// <param name="sender">Der Sender der Nachricht</param>
    /// <param name="fileName">Der Name der Datei, die geladen wurde inkl. Endung.</param>
    public delegate void ProjectOrSceneLoadedEventHandler(object sender, string fileName, ProjectOrSceneLoadType loadType);
}
