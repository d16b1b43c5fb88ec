/*
 * Builds the version and build strings shown by the application from the entry assembly's version
 * numbers and the flags in Config.ApplicationSettings, ApplicationSettingsInterOp3DS and
 * DentalConfig.ConfigBase. BuildDate turns the build number into a date. The prefix and "V
 * major.minor" properties are the building blocks that ProductName, EngineBuildShort and
 * EngineBuildString join with the build number, a 64bit marker and optional internal or prototype
 * tags. Every property is read-only and recomputed on each access, with no cached state.
 */
using System;

namespace ZendeNo.InterOp._FENDELOR
{
    public class VersionUtil
    {
        public VersionUtil() { }

        public static string BuildDate
        {
            get
            {                
                DateTime date = new DateTime(2000, 01, 01);
                // The build component is treated as a count of days after a fixed base date, so a
                // build number of 45 gives the base date plus 45 days.
                DateTime firstCompileDate = date.AddDays(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build);

                string dateId = firstCompileDate.Year + "-";
                // Pads the month and day to two digits by hand, so month 3 becomes "03" and the
                // result reads year-MM-dd.
                if (firstCompileDate.Month.ToString().Length < 2)
                    dateId += "0";

                dateId += firstCompileDate.Month + "-";

                if (firstCompileDate.Day.ToString().Length < 2)
                    dateId += "0";

                dateId += firstCompileDate.Day;
                return dateId;
            }
        }

        public static string ProductName
        {
            get
            {                
                String cleanProductVersion;

                if(Config.ApplicationSettings.ShowFullVersionNumber)
                    cleanProductVersion = (ProductVersionStringForDisplay + " ");
                else
                {
                    // When the full version is hidden, only the prerelease prefix remains, and it
                    // gets a trailing space only if it is non-empty, so the build number in
                    // brackets never has a doubled space in front of it.
                    cleanProductVersion = (ProductVersionStringForDisplayPrefixOnly);
                    if (!string.IsNullOrEmpty(cleanProductVersion))
                        cleanProductVersion += " ";
                }
                
                string clearance = Config.ApplicationSettings.VendorProductName;
                // The vendor version is appended only when the title flag is set and the version
                // text is non-empty.
                if (Config.ApplicationSettings.ShowVendorProductVersionInWindowTitle)
                {
                    if (!string.IsNullOrEmpty(Config.ApplicationSettings.VendorProductVersion))
                        clearance = clearance + " " + Config.ApplicationSettings.VendorProductVersion;
                }



                // With vendor name "X", prefix hidden and build 123 on 64-bit, this gives "X (123)
                // 64bit".
                string s = clearance + " " + cleanProductVersion + "(" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build + ")" + (DentalConfig.ConfigBase.Is64Bit ? " 64bit" : "");
                return s;
            }
        }


        public static string EngineBuildShort
        {
            get
            {
                string internalOrTestVersionTag = "";

                // A build without the build system gets only "-with-BE", and the internal or
                // prototype branch tags are then skipped.
                if (ApplicationSettingsInterOp3DS.IsBuildWithoutBuildSystem)
                {
                    internalOrTestVersionTag += "-with-BE";
                }
                else if (Config.ApplicationSettings.IsInternalOrPrototypeVersion || Config.ApplicationSettings.IsPrototypeRelease == true)
                {
                    // The default tag text only gates whether a branch suffix is added; the suffix
                    // itself is always one of the fixed markers -RB, -TB or -IB, checked in that
                    // order.
                    if (!string.IsNullOrEmpty(Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault))
                    {                        
                        if (ApplicationSettingsInterOp3DS.IsBuildFromReleaseBranch)
                        {
                            internalOrTestVersionTag += "-RB";                            
                        }
                        else if (ApplicationSettingsInterOp3DS.IsBuildFromTestBranch)
                        {
                            internalOrTestVersionTag += "-TB";                            
                        }
                        else
                        {
                            internalOrTestVersionTag += "-IB";                            
                        }
                    }                   
                }

                string tempBuildValue = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build + (DentalConfig.ConfigBase.Is64Bit ? " 64bit" : "");
                #region Show Version Number                

                if (Config.ApplicationSettings.ShowFullVersionNumber)
                    tempBuildValue = ProductVersionStringForDisplayShort + " " + tempBuildValue;
                #endregion

                // The tag goes after the 64bit marker, so for example "V3.1 123 64bit-RB" when the
                // full version is shown.
                return tempBuildValue + internalOrTestVersionTag;
            }
        }

        public static string EngineBuildString
        {
            get
            {
                string internalOrTestVersionTag = "";
               
                if (Config.ApplicationSettings.IsInternalOrPrototypeVersion || Config.ApplicationSettings.IsPrototypeRelease==true)
                {
                    if (!string.IsNullOrEmpty(Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault))
                    {                        
                        // Unlike EngineBuildShort, this uses the configured tag text itself and
                        // adds a prototype warning instead of a branch marker.
                        internalOrTestVersionTag = internalOrTestVersionTag + " " + Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault + " - Prototype Use Only";
                    }
                }
                // Reads as "build: date Updated", then the 64bit marker and the tag, with the
                // version prefix added in front below.
                string tempBuildValue = "" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build + ": " + BuildDate + " Updated " + (DentalConfig.ConfigBase.Is64Bit ? " 64bit" : "") + " " + internalOrTestVersionTag;

                string cleanProductVersion = tempBuildValue;
                
                if (Config.ApplicationSettings.ShowFullVersionNumber)
                    cleanProductVersion = (ProductVersionStringForDisplay + " " + cleanProductVersion);
                else
                    cleanProductVersion = (ProductVersionStringForDisplayPrefixOnly + " " + cleanProductVersion);         
                return cleanProductVersion;
            }
        }

        public static string ProductVersionStringForDisplayPrefixOnly
        {
            get
            {
                string alphaBeta = "";
                // The prefix is non-empty only when BuildInfo.BuildNumberDay is zero; otherwise
                // callers get an empty string.
                if (BuildInfo.BuildNumberDay == 0)
                {
                    alphaBeta = "Prerelease Version: ";
                }
                return alphaBeta;
            }
        }

        public static string ProductVersionStringForDisplay
        {
            get
            {
                string alphaBeta = ProductVersionStringForDisplayPrefixOnly;
                // For assembly version 3.1 this gives "V3.1", or "Prerelease Version: V3.1" when
                // the prefix applies.
                string s = alphaBeta+ "V" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Minor;
                return s;
            }
        }

        public static string ProductVersionStringForDisplayShort
        {
            get
            {
                // Same "V major.minor" text without the prerelease prefix, for the compact
                // EngineBuildShort string.
                string s =  "V" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Minor;
                return s;
            }
        }
    }
}
