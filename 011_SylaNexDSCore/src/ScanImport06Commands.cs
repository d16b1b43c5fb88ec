/*
 * Declares the routed UI commands raised from the DS Core scan-import notification. Each command
 * is a static instance owned by this class. ScanImport06NotificationController binds a handler to
 * each one at class level on Control and returns them from its CommandAction lookup.
 */
using System.Windows;
using System.Windows.Input;
using DentalConfig;

namespace SylaNex.DSCore;

public class ScanImport06Commands
{
    public static readonly RoutedUICommand OpenDentalProject = new RoutedUICommand("OpenProjectDSCore", "OpenProjectDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand RemoveProject = new RoutedUICommand("RemoveProjectDSCore", "RemoveProjectDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand OverrideProject = new RoutedUICommand("OverrideProjectDSCore", "OverrideProjectDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand KeepProject = new RoutedUICommand("KeepProjectDSCore", "KeepProjectDSCore", typeof(ScanImport06Commands));
    /// <summary>
    /// The text and name of this command, EnrichPracticeDataDSCore, do not match the field name.
    /// Code refers to the command through the field, so renaming the field and changing the string
    /// are separate edits.
    /// </summary>
    public static readonly RoutedUICommand ResolveConflict = new RoutedUICommand("EnrichPracticeDataDSCore", "EnrichPracticeDataDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand OpenDentalProjectInExplorer = new RoutedUICommand("OpenInExplorerDSCore", "OpenInExplorerDSCore", typeof(ScanImport06Commands));
    /// <summary>
    /// Unlike its neighbours, this command's text has no DSCore suffix, so it must stay distinct
    /// from the DSCore-suffixed project-folder command above.
    /// </summary>
    public static readonly RoutedUICommand OpenOriginProjectInExplorer = new RoutedUICommand("OpenInExplorerSourceDir", "OpenInExplorerSourceDir", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand ShowChanges = new RoutedUICommand("ShowChangesDSCore", "ShowChangesDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand ShowErrors = new RoutedUICommand("ShowErrorsDSCore", "ShowErrorsDSCore", typeof(ScanImport06Commands));
    public static readonly RoutedUICommand DeleteProjectImportTriggerFile = new RoutedUICommand("DeleteProjectImportTriggerFileDSCore", "DeleteProjectImportTriggerFileDSCore", typeof(ScanImport06Commands));
}
