/*
 * Builds a URL by reading a project file's ProjectGUID element and putting it into a template,
 * then opens it with ProcessFactory. Failures are shown in translated message boxes. GetFullURL
 * reads the file; OpenURL calls it and handles errors from the start step.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using DentalConfig;
using DentalConfig.Utils;

namespace dentalProject2Web
{
    class DentalProjectUrlOpener
    {
        public string DentalProjectFilePath { get; private set; }
        public string URLTemplate { get; private set; }

        public DentalProjectUrlOpener(string dentalProjectFilePath, string urlTemplate)
        {
            DentalProjectFilePath = dentalProjectFilePath;
            URLTemplate = urlTemplate;
        }

        private string GetProjectGUID()
        {
            // XML errors or a missing file are not caught here and reach the caller.
            using (XmlTextReader xmlReader = new XmlTextReader(this.DentalProjectFilePath))
            {
                // This stops the reader from resolving external resources the file refers to.
                xmlReader.XmlResolver = null;
                // Takes the first ProjectGUID element anywhere in the file, in document order.
                if (xmlReader.ReadToFollowing("ProjectGUID"))
                    return xmlReader.ReadElementContentAsString();
            }

            return null;
        }

        private string GetFullURL()
        {
            if (!string.IsNullOrWhiteSpace(GetProjectGUID()))
            {
                // Every placeholder is replaced: for example, "open?id={ProjectGUID}" with GUID
                // "abc" gives "open?id=abc". The file is read once for the check and again here.
                return URLTemplate.Replace("{ProjectGUID}", GetProjectGUID());
            }

            return null;
        }

        public void OpenURL()
        {
            // GetFullURL is outside the try, so its exceptions propagate to the caller.
            var url = GetFullURL();
            if (!string.IsNullOrEmpty(url))
            {
                try
                {

                    ProcessFactory.Start(url);
                }
                catch (Win32Exception e)
                {
                    // Only this error code shows a message; with any other code the exception is
                    // caught without one.
                    if (e.ErrorCode == -2147467259)
                    {
                        SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("BrowserNotInstalled", new object[] { url, e.Message }),
                            DentalConfig.ConfigBase.Translation.StringFormat("BrowserNotInstalled.Title", new object[] { Program.AppName }));
                    }
                }
                catch (Exception e)
                {
                    SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("GenericOpenURLError", new object[] { url, e.Message }),
                        DentalConfig.ConfigBase.Translation.StringFormat("GenericOpenURLError.Title", new object[] { Program.AppName }));
                }
            }
            else
            {
                // Reached when the element is missing, empty or whitespace.
                DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("ProjectGUIDMissing", new object[] { DentalProjectFilePath }),
                    DentalConfig.ConfigBase.Translation.StringFormat("ProjectGUIDMissing.Title", new object[] { Program.AppName }),
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
