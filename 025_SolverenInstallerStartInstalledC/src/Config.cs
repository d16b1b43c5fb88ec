/*
 * Holds the settings this program reads: the application identity, the download page address and
 * where the installer is found, plus any extra installer arguments. The static constructor of
 * Config puts a default instance into the settings field it shares with its base class, so
 * Config.ApplicationSettings is ready before Main loads any file.
 */
using DentalConfig;
using welnodor;

namespace SolverenInstallerStartInstalledClientOrShowWebPage
{
	[GenerateXmlSerializerIncludeAttribute]
	public class ApplicationSettingsInstallAndUpdateTool : ApplicationSettingsProviderBase
	{
		public string   ApplicationVersion;
		public string   ApplicationType;
		public string   ApplicationCID;
		public string   ApplicationExePath;

		public string   ApplicationVendorProductName;

		public string   DownloadPageUrl;

		public string   SolverenInstallerLocation;
		public string   SolverenInstallerAdditionalCLA;
		public ApplicationSettingsInstallAndUpdateTool()
		{
			DownloadPageUrl = "https://download.vendor.example/SolverenInstaller";
			// Kept with the environment variable unexpanded; Main expands it just before checking
			// the file exists.
			SolverenInstallerLocation = @"%ProgramW6432%\SolverenInstaller\SolverenInstaller.exe";
		}
	}

	public class Config : ConfigBase
	{
		static Config()
		{
			ApplicationSettings = new ApplicationSettingsInstallAndUpdateTool();
		}
		
		public static ApplicationSettingsInstallAndUpdateTool ApplicationSettings
		{
			get
			{
				// The cast gives null if the shared field holds another settings type.
				return _ApplicationSettingsProviderBase as ApplicationSettingsInstallAndUpdateTool;
			}

			set
			{
				_ApplicationSettingsProviderBase = value;
			}
		}

		public static ApplicationSettingsInstallAndUpdateTool ApplicationSettingsWrapper
		{
			get
			{
				return ApplicationSettings;
			}
		}
	}
}
