using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using DentalData;
using DentalServices;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Language abstraction layer.
/// </summary>
/// <param name="languageId">
/// Language identifier, see <see cref="ApplicationSettingsProviderBase.LanguageDir"/> for the enumeration of valid values.
/// </param>
public class Language
{
    public Language(string languageId)
    {
        LanguageId = languageId;
    }

    /// <summary>
    /// Language identifier, i.e. the name of the last part of the directory path containing the XML library files.
    /// </summary>
    public string LanguageId { get; }

    /// <summary>
    /// The name of this language as displayed in language lists, e.g. the language selection combo box.
    /// </summary>
    public string DisplayName
    {
        get
        {
            // Initialized because it is passed by ref; the value is only returned when
            // TryTranslate reports success.
            string TranslatedLanguageName = string.Empty;
            // A "<LanguageId>.Language" entry takes precedence over the fixed mapping below, so a
            // language can be renamed or added by adding that one key.
            if (ConfigBase.Translation.TryTranslate($"{LanguageId}.Language", ref TranslatedLanguageName))
            {
                return TranslatedLanguageName;
            }

            // String switch matching is exact and case-sensitive, so "English" falls through to
            // the default arm. Any unmapped id is shown raw; for example, "latvian" displays as
            // "latvian".
            return LanguageId switch
            {
                "english" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.English"],
                "chinese-simplified" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.ChineseSimplified"],
                "chinese-traditional" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.ChineseTraditional"],
                "czech" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Czech"],
                "dutch" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Dutch"],
                "finnish" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Finnish"],
                "french" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.French"],
                "german" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.German"],
                "greek" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Greek"],
                "italian" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Italian"],
                "japanese" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Japanese"],
                "korean" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Korean"],
                "polish" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Polish"],
                "portuguese" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Portuguese"],
                "russian" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Russian"],
                "serbian" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Serbian"],
                "spanish" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Spanish"],
                "swedish" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Swedish"],
                "turkish" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Turkish"],
                "hungarian" => ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.DisclaimerTextLanguage.Hungarian"],
                _ => LanguageId,
            };
        }
    }

    /// <summary>
    /// The .NET system culture name for this <see cref="LanguageId"/>, e.g. the
    /// culture name of the language displayed in the software suite GUI.
    /// </summary>
    public string CultureName
    {
        get
        {
            // Yields null rather than throwing for ids missing from the map, so callers must
            // handle null.
            return I18nProvider.CultureNameForLanguageSetting.ContainsKey(LanguageId)
                ? I18nProvider.CultureNameForLanguageSetting[LanguageId]
                : null;
        }
    }

    /// <summary>
    /// Returns the translation of the <paramref name="keyword"/>
    /// from the resource configuration of this product (WPFOnlineResources).
    /// </summary>
    public string GetTranslation(string keyword)
    {
        // A new provider is created and the XML file is loaded on every call, so each lookup
        // rereads the file.
        ITranslationProvider translation = new I18nProvider();
        // For example, assembly name "App" and LanguageId "german" give
        // "<LanguageDir>/german/App-german.xml".
        string XmlLibraryFileName = GetProductIdentifierForLanguageLookup() + "-" + LanguageId + ".xml";
        string XmlLibraryFilePath = FileUtil.JoinPaths(ConfigBase.ApplicationSettings.LanguageDir, FileUtil.JoinPaths(LanguageId, XmlLibraryFileName));
        translation.Load(XmlLibraryFilePath);
        return translation[keyword];
    }

    /// <summary>
    /// The file-name prefix is the name of the version-base assembly, not of the assembly running
    /// this code.
    /// </summary>
    private static string GetProductIdentifierForLanguageLookup()
    {
        return ApplicationSettingsProviderBase.AssemblyForVersionBase.GetName().Name;
    }
}
