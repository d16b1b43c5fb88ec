/*
 * Builds or updates one patient's HTML list of generated smile videos in a target directory.
 * CreateOrUpdateHtmlFile looks for the patient's existing list file or makes a new time-stamped
 * name. It then loads that file, or parses a template resource, into _xmlDocument. Next it sets
 * the translated header and title, adds the patient-id line and merges the video entries, then
 * saves. Every step after loading reads the shared _xmlDocument, so they only run once
 * LoadHtmlFile has returned true.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using DentalConfig;
using DentalData.SmileDesign.Helpers;
using DentalConfig.Extensions;

namespace DentalProcessorControls.SmileDesign.Utils;

internal class SmileVidUploadHtmlFileProvider
{
    private const string HeaderElementXPath = "/html/body/header";
    private const string HeaderH1ElementXPath = "/html/body/header/h1";
    private const string TitleElementXPath = "/html/head/title";

    private readonly List<SmileVideoGeneratedVideoMetaData> _metaDataForGeneratedVideos;
    private readonly string _patientId;
    /// <summary>
    /// Colons are not allowed in Windows file names, so an id like "A:12" becomes "A_12" in the
    /// file name.
    /// </summary>
    private string PatientIdForFileName => _patientId.Replace(':', '_');

    private XDocument? _xmlDocument;

    public SmileVidUploadHtmlFileProvider(List<SmileVideoGeneratedVideoMetaData> metaDataForGeneratedVideos, string patientId)
    {
        _metaDataForGeneratedVideos = metaDataForGeneratedVideos;
        _patientId = patientId;
    }

    public void CreateOrUpdateHtmlFile(string targetDirectory)
    {
        // The timestamp part of the name is matched by a wildcard, so a patient's existing list is
        // reused no matter when it was created.
        var fileName = GetOrGenerateFileName(targetDirectory);
        if (!LoadHtmlFile(fileName))
        {
            return;
        }

        TranslateTemplate();
        AddPatientIdToHeader();
        AddMetaDataForGeneratedVideos();

        _xmlDocument!.Save(fileName);
    }

    private bool LoadHtmlFile(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
            {
                _xmlDocument = XDocument.Load(fileName);
                return true;
            }

            // The template resource is parsed as XML, so it has to be well-formed.
            var xml = Properties.Resources.ResourceManager.GetString("SmileVideoList_Template")!;
            _xmlDocument = XDocument.Parse(xml);
            return true;
        }
        catch (Exception ex)
        {
            // On failure the exception is reported and false is returned, so the caller skips
            // saving.
            ErrorReporting.HandleException(ex, true);
            return false;
        }
    }

    private string GetOrGenerateFileName(string targetDirectory)
    {
        try
        {
            var fileNames = Directory.GetFiles(targetDirectory
                , "SmileVideoList_*_" + PatientIdForFileName + ".html");
            // If several files match, the first one Directory.GetFiles returns is used. A new name
            // looks like SmileVideoList_yyyy-MM-dd-HH-mm-ss_A_12.html.
            return fileNames.FirstOrDefault()
                   ?? Path.Combine(targetDirectory, $"SmileVideoList_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}_{PatientIdForFileName}.html");
        }
        catch (Exception ex)
        {
            ErrorReporting.HandleException(ex, true);
            return string.Empty;
        }
    }

    private void TranslateTemplate()
    {
        var header = _xmlDocument!.XPathSelectElement(HeaderH1ElementXPath);
        header?.SetValue(ConfigBase.Translation["SmileDesign.SmileVid.HtmlExport.Header"]);

        var title = _xmlDocument!.XPathSelectElement(TitleElementXPath);
        title?.SetValue(ConfigBase.Translation["SmileDesign.SmileVid.HtmlExport.Title"]);
    }

    private void AddPatientIdToHeader()
    {
        var header = _xmlDocument!.XPathSelectElement(HeaderElementXPath);
        // A header that already holds a p element is left alone, so updating an existing file does
        // not add a second patient-id line.
        if (header == null || header.Element("p") is not null)
        {
            return;
        }

        header.Add(new XElement("p"
            , ConfigBase.Translation.StringFormat("SmileDesign.SmileVid.HtmlExport.PatientId", _patientId)));
    }

    private void AddMetaDataForGeneratedVideos()
    {
        var smileVidDataDiv = _xmlDocument!.XPathSelectElement("//div[@id='SmileVidData']");

        foreach (var metaData in _metaDataForGeneratedVideos)
        {
            // The child divs are read again on each pass so that entries inserted for earlier
            // metadata count for both duplicate checks and ordering.
            var allVideoDivs = smileVidDataDiv!.Elements("div").ToList();
            // An entry matches when the first attribute of its link contains the video URL as a
            // substring.
            var existingVideoDivs = allVideoDivs.Where(videoData
                    => videoData.Element("a")?.FirstAttribute?.Value.Contains(metaData.Url)
                       == true)
                .ToList();
            if (existingVideoDivs.Any())
            {
                //only the creation timestamp should be updated, rest should stay the same
                existingVideoDivs.First().Element("h2")?.SetValue(metaData.TimeStamp.ToString("yyyy-MM-dd-HH:mm:ss"));
                continue;
            }

            var newElement = metaData.CreateHtmlXElement();
            // The first entry whose h2 text sorts below the new entry's h2 text is chosen. With
            // yyyy-MM-dd-HH:mm:ss timestamps, text order matches time order, so a newer video goes
            // in front of the first older one and the list stays newest first. An entry with no h2
            // compares as null, which sorts lowest, so the new entry goes before it.
            var videoDivWithLargerTimestamp = allVideoDivs.FirstOrDefault(element => string.Compare(element.Element("h2")?.Value, newElement.Element("h2")?.Value, StringComparison.InvariantCulture) < 0);
            if (videoDivWithLargerTimestamp == null)
            {
                // No older entry exists, for example when the list is empty, so the new entry is
                // appended at the end.
                smileVidDataDiv!.Add(newElement);
                continue;
            }
            videoDivWithLargerTimestamp.AddBeforeSelf(newElement);
        }
    }
}
