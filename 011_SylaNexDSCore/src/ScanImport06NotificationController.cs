/*
 * Drives the DS Core scan-import notifications on top of AImportNotificationController. The
 * constructor routes each ScanImport06Commands command to a handler, and the indexer maps the base
 * class's CommandAction values onto those commands. Most handlers log a usage statistic and then
 * delegate to a base-class method acting on ActiveProject. The others read or remove ActiveProject
 * themselves from the shared Projects list. Deleting a trigger file first asks the user for
 * confirmation, and only a successful deletion removes the project's notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalConfig;
using SylaNex.Import.Common;
using SylaNex.DSCore.FormatConversion;
using solverenScanManager;

namespace SylaNex.DSCore;

public class ScanImport06NotificationController : AImportNotificationController
{
	/// <summary>
	/// WPF class command bindings belong to the Control type rather than to this instance. Once
	/// registered, they apply to every control in the application, and this class never unregisters
	/// them.
	/// </summary>
	public ScanImport06NotificationController()
	{
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.OpenDentalProject, ExecuteLoadTreatment, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.RemoveProject, ExecuteRemoveTreatment, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.OverrideProject, ExecuteOverrideTreatment, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.KeepProject, ExecuteKeepTreatment, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.ResolveConflict, ExecuteResolveConflict, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.OpenDentalProjectInExplorer, ExecuteOpenInExplorer, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.OpenOriginProjectInExplorer, ExecuteOpenInExplorerSourceDir, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.ShowChanges, ExecuteShowChanges, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.ShowErrors, ExecuteShowErrors, CanAlwaysExecuteHandler));
		CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(ScanImport06Commands.DeleteProjectImportTriggerFile, ExecuteDeleteProjectImportTriggerFile, CanAlwaysExecuteHandler));
    }

    /// <summary>
    /// Drops every entry with the new project's Id but a different ImportState. Returns true when
    /// no entry with that Id remains or when something was dropped. Example: list {A, Error}, new
    /// {A, Done}: the old entry is removed and the method returns true. List {A, Done}, new {A,
    /// Done}: nothing is removed, A is still present, and it returns false.
    /// </summary>
    protected override bool CleanupPreviousInfoWhenNewArrives(ImportInfo newProject)
	{
        var obsoletedOthers = Projects.Where(p => p.Id == newProject.Id &&
                                                  p.ImportState != newProject.ImportState)
            .ToList();

        // The matches were copied into a list first, so Projects is not modified while Where is
        // still enumerating it.
        obsoletedOthers.ForEach(p => Projects.Remove(p));
		return !Projects.Any(p => p.Id == newProject.Id) || obsoletedOthers.Count>0;
	}

	/// <summary>
	/// CommandAction values without a case here get null.
	/// </summary>
	protected override ICommand this[CommandAction action]
	{
		get
		{
			ICommand viewCmd = null;

			switch (action)
			{
				case CommandAction.OpenProject:
					viewCmd = ScanImport06Commands.OpenDentalProject;
				break;

				case CommandAction.OpenProjectInExplorer:
					viewCmd = ScanImport06Commands.OpenDentalProjectInExplorer;
				break;

                case CommandAction.OpenOriginProjectInExplorer:
			        viewCmd = ScanImport06Commands.OpenOriginProjectInExplorer;
			        break;
                
				case CommandAction.RemoveProject:
					viewCmd = ScanImport06Commands.RemoveProject;
				break;

				case CommandAction.OverrideProject:
					viewCmd = ScanImport06Commands.OverrideProject;
				break;


				case CommandAction.KeepProject:
					viewCmd = ScanImport06Commands.KeepProject;
				break;

				case CommandAction.ResolveConflict:
					viewCmd = ScanImport06Commands.ResolveConflict;
				break;

				case CommandAction.ShowChanges:
					viewCmd = ScanImport06Commands.ShowChanges;
				break;

				case CommandAction.ShowErrors:
					viewCmd = ScanImport06Commands.ShowErrors;
				break;

				case CommandAction.DeleteProjectImportTriggerFile:
					viewCmd = ScanImport06Commands.DeleteProjectImportTriggerFile;
				break;
			}

			return viewCmd;
		}
	}

	/// <summary>
	/// Every command is always enabled. Handlers that need a project return quietly when
	/// ActiveProject is null.
	/// </summary>
	private void CanAlwaysExecuteHandler(object sender, CanExecuteRoutedEventArgs args)
	{
		args.CanExecute = true;
	}

	/// <summary>
	/// This name is also inserted into the trigger-file deletion dialog's title and text.
	/// </summary>
	public override string ScanImportName => "DS Core";

	protected override string GetImporterId()
	{
		return "ScanImport06";
	}

	/// <summary>
	/// Only an import left in the Error state is affected, and its case data is cleaned only when
	/// the application setting enables it. Other states are left untouched.
	/// </summary>
	protected override void PostLoadActiveProject(ImportInfo importInfo)
	{
		if (importInfo.ImportState == ImportState.Error)
		{
			if (Config.ApplicationSettings.ScanImport06DeleteImportInfoWhenOpeningOrderWithIncompleteDataImport)
			{
				importInfo.CleanUpCaseData();
			}
		}
	}

	private void ExecuteLoadTreatment(object sender, ExecutedRoutedEventArgs e)
	{
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationLoadTreatment");
        LoadActiveProject();
	}

	private void ExecuteRemoveTreatment(object sender, ExecutedRoutedEventArgs e)
	{
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationRemoveTreatment");
        RemoveActiveProject();
	}

	/// <summary>
	/// Runs the project's conflict action, if any, before removing it. The project is captured
	/// once, so the removal targets the same entry that was resolved.
	/// </summary>
	private void ExecuteOverrideTreatment(object sender, ExecutedRoutedEventArgs e)
	{
        ImportInfo projectInfo = ActiveProject;
		if (projectInfo == null)
		{
			return;
		}

		// overridde an open project
		projectInfo.ConflictResolveAction?.Invoke();
        
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationOverrideTreatment");
        Projects.Remove(projectInfo);
	}

	/// <summary>
	/// Has the same effect as removing the project; only the logged statistic key differs.
	/// </summary>
	private void ExecuteKeepTreatment(object sender, ExecutedRoutedEventArgs e)
	{
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationKeepTreatment");
        RemoveActiveProject();
	}

	private void ExecuteResolveConflict(object sender, ExecutedRoutedEventArgs e)
	{
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreProjectImportConflictResolver");
        ResolveConflictActiveProject();
	}

	private void ExecuteOpenInExplorer(object sender, ExecutedRoutedEventArgs e)
	{
		welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationOpenInExplorer");
		OpenDentalProjectInExporer();
	}
    
    /// <summary>
    /// Logs the same statistic key as ExecuteOpenInExplorer, so opening the source folder and
    /// opening the project folder are counted together.
    /// </summary>
    private void ExecuteOpenInExplorerSourceDir(object sender, ExecutedRoutedEventArgs e)
	{
		welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("DSCoreNotificationOpenInExplorer");
		OpenSourceProjectInExporer();
	}

	/// <summary>
	/// Unlike the other handlers, this one logs no usage statistic.
	/// </summary>
	private void ExecuteShowChanges(object sender, ExecutedRoutedEventArgs e)
	{
		OpenFolderInExplorerAndSelectItems();
	}

	private void ExecuteShowErrors(object sender, ExecutedRoutedEventArgs e)
	{
		ImportInfo projectInfo = ActiveProject;
		if (projectInfo == null)
		{
			return;
		}

		// Message layout: the error text, a blank line, then the translated source-folder line
		// with OriginProjectPath. The dialog title carries ProjectId.
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(projectInfo.Error);
		sb.AppendLine();
		sb.AppendLine(Config.Translation.StringFormat("SylaNex.Import.ProjectSourceFolder", projectInfo.OriginProjectPath));

		SolverenMessageBox.Show(sb.ToString(), Config.Translation.StringFormat("SylaNex.Import.ShowError.Title", projectInfo.ProjectId));
	}

	/// <summary>
	/// Sequence: log the request, ask for confirmation, delete the file, and only then remove the
	/// notification. Cancelling, an exception or a false delete result each log their own event and
	/// leave the project listed.
	/// </summary>
	private void ExecuteDeleteProjectImportTriggerFile(object sender, ExecutedRoutedEventArgs e)
	{
		ErrorReporting.AddSessionEvent("ScanImport06CorruptedProjectImportTriggerFileDeletionRequested");
		bool userConfirmedDeletion = UserConfirmedProjectImportTriggerFileDeletion();
		if (!userConfirmedDeletion)
		{
			ErrorReporting.AddSessionEvent("ScanImport06CorruptedProjectImportTriggerFileDeletionCancelled");
			return;
		}
		
		try
		{
			// The flag now holds the deletion result, so the check below tests the delete rather
			// than the user's answer.
			userConfirmedDeletion = DeleteImportProjectTriggerFile();
		}
		catch (Exception ex)
		{
			ErrorReporting.AddSessionEvent($"ScanImport06CorruptedProjectImportTriggerFileDeletionFailed(Exception={ex})");
			return;
		}
		if (!userConfirmedDeletion)
		{
			ErrorReporting.AddSessionEvent("ScanImport06CorruptedProjectImportTriggerFileDeletionFailed");
			return;
		}
		
		// Reached only after the file was deleted, so a failed deletion keeps the notification
		// available for another attempt.
		RemoveActiveProject();
		
		ErrorReporting.AddSessionEvent("ScanImport06CorruptedProjectImportTriggerFileDeleted");
	}

	/// <summary>
	/// Result 1 counts as confirmation, which lines up with answerDelete being second in optionData
	/// (position 1). Keep the list order and this check in step, or the choices swap meaning.
	/// </summary>
	private bool UserConfirmedProjectImportTriggerFileDeletion()
	{
		string titleInfo = Config.Translation.StringFormat("ScanImportCommon.DeleteProjectImportTriggerFile.Confirmation.Title", ScanImportName);
		string textInfo = Config.Translation.StringFormat("ScanImportCommon.DeleteProjectImportTriggerFile.Confirmation", ScanImportName);

		var answerCancel =
			new MultiMessageBoxItemData(
				Config.Translation["ScanImportCommon.DeleteProjectImportTriggerFile.Cancel.Title"], 
				Config.Translation["ScanImportCommon.DeleteProjectImportTriggerFile.Cancel"],
				(ImageSource)Config.Icon["Close.Icon"]);

		var answerDelete =
			new MultiMessageBoxItemData(
				Config.Translation["ScanImportCommon.DeleteProjectImportTriggerFile.Delete.Title"], 
				Config.Translation["ScanImportCommon.DeleteProjectImportTriggerFile.Delete"],
				(ImageSource)Config.Icon["DeleteEntry"]);
		
		var optionData = 
			new List<MultiMessageBoxItemData>
			{
				answerCancel,
				answerDelete,
			};
		
		// Making the main window the owner keeps the modal dialog over it. The main window is
		// activated before ShowDialog, which blocks until the user answers.
		var dlg = new MultiMessageBoxWindow(titleInfo, textInfo, optionData, MessageBoxImage.Question)
		{
			Owner = Application.Current.MainWindow,
		};
		Application.Current.MainWindow.Activate();
		dlg.ShowDialog();

		return dlg.Result == 1;
	}

	/// <summary>
	/// Does nothing when no project is active.
	/// </summary>
	private void RemoveActiveProject()
	{
        ImportInfo projectInfo = ActiveProject;
		if (projectInfo == null)
		{
			return;
		}
        
		Projects.Remove(projectInfo);
	}
}
