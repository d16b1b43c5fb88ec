/*
 * Picks how to hand the user an installer: run the installed one, or send them to a download page.
 * Main first fills the shared Config.ApplicationSettings from a defaults file and then a settings
 * file in the config directory. It then expands the installer path. If that file exists, LaunchExe
 * starts it with this process's own arguments. Otherwise OpenURL opens the configured HTTPS page
 * with the application's identity added as query parameters.
 */
using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Windows;

namespace SolverenInstallerStartInstalledClientOrShowWebPage
{
	class Program
	{
		static void Main(string[] args)
		{
			var filePath = "";
			try
			{
				filePath = Config.ApplicationSettings.ConfigDir + @"\defaultsettings-exoinstallerhelper.xml";
				// Defaults load first so the settings file read next can override them.
				ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(filePath, Config.ApplicationSettings, "SolverenInstallerStartInstalledClientOrShowWebPage", (HashSet<string>)null, (ISet<string>)null, true, null);

				filePath = Config.ApplicationSettings.ConfigDir + @"\settings-exoinstallerhelper.xml";
				ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(filePath, Config.ApplicationSettings, "SolverenInstallerStartInstalledClientOrShowWebPage", (HashSet<string>)null, (ISet<string>)null, true, null);
			}
			catch (Exception e)
			{
				SolverenMessageBox.Show("Error Loading File: \"" + filePath + "\"\n\n" + e.ToString(), "Error during initialization");
				// A failed load ends the run with exit code -1, before any launch or browser.
				Environment.ExitCode = -1;
				return;
			}

			var solverenInstallerLocation = Environment.ExpandEnvironmentVariables(Config.ApplicationSettings.SolverenInstallerLocation);

			if (System.IO.File.Exists(solverenInstallerLocation))
			{
				LaunchExe(solverenInstallerLocation);
			}
			else
			{
				var downloadPageUrl = Config.ApplicationSettings.DownloadPageUrl;
				// Only an https link is opened, matched case-insensitively; an empty, missing or
				// http link gets a message instead.
				if (!string.IsNullOrWhiteSpace(downloadPageUrl) && downloadPageUrl.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
				{
					OpenURL(downloadPageUrl);
				}
				else
				{
					SolverenMessageBox.Show("No download link provided, or the download link is insecure");
				}
			}
		}

		static void LaunchExe(string path)
		{
			string commandLine = Environment.CommandLine;
			string thisExeCallPath = Assembly.GetEntryAssembly().Location;
			// Removes this executable's path, quoted and then bare, from the raw command line, so
			// only the caller's arguments go on to the installer.
			commandLine = commandLine.Replace("\"" + thisExeCallPath + "\"", "").Replace(thisExeCallPath, "");

			if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.SolverenInstallerAdditionalCLA))
			{
				// Extra configured arguments go after the forwarded ones, joined by a space.
				commandLine = string.Join(" ", [commandLine, Config.ApplicationSettings.SolverenInstallerAdditionalCLA]);
			}

			try
			{
				Process.Start(path, commandLine);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to open: " + path + ".\r\nError: " + ex.Message);
			}
		}

		static void OpenURL(string url)
		{
			try
			{
				var queryArgsStr = ToQueryString(new Dictionary<string, string>
				{
					{ "applicationCID", Config.ApplicationSettings.ApplicationCID ?? "" },
					{ "applicationType", Config.ApplicationSettings.ApplicationType },
					{ "applicationVersion", Config.ApplicationSettings.ApplicationVersion },
					{ "vpn", Config.ApplicationSettings.ApplicationVendorProductName }
				});

				ProcessFactory.Start(BuildFinalUri(url, queryArgsStr));
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to launch browser.\r\nURL: " + url + ".\r\nError: " + ex.Message);
			}
		}

		private static string BuildFinalUri(string url, string queryString)
		{
			var ub = new UriBuilder(url);
			ub.Query = ub.Query.Length > 1 ? ub.Query + "&" + queryString : ub.Query + queryString;
			return ub.Uri.ToString();
		}

		public static string ToQueryString(Dictionary<string, string> dict)
		{
			// This empty collection URL-encodes the keys and values when ToString builds the
			// "k=v&k2=v2" text.
			var nvc = HttpUtility.ParseQueryString(string.Empty);

			foreach (var item in dict)
			{
				nvc.Add(item.Key, item.Value);
			}

			return nvc.ToString();
		}
	}
}
