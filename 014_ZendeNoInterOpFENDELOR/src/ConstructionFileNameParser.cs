/*
 * Reads a construction file name and pulls out three things: the part keyword, the teeth it
 * covers, and whether it spans a full arch. It returns a ConstructionParseInfo, or null when the
 * name does not fit. The four entry points differ in the name shape they accept: Parse and
 * ParsePartial want a stem that still ends in ".stl" after the last extension is dropped,
 * ParseModel wants one that does not, and ParseSurgicalGuide wants a "_surgicalguide" ending. Each
 * one lowercases the name, trims known suffixes from its end and then looks for the teeth segment
 * with the shared teeth pattern. Numbered teeth become a list sorted by TOOTH_NUMBER_TO_EXTENDED,
 * and a full arch becomes a single marker tooth, from which ConstructionParseInfo derives the jaw
 * and a display label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZendeNo.InterOp._FENDELOR
{
    public static class ConstructionFileNameParser
    {
        /// <summary>
        /// Finds the first "_" plus part keyword anywhere in the name, with an optional "(n)" whose
        /// digits land in the "number" group; longer keywords such as "opposingmodel" are listed
        /// before "opposing", so the longer one wins at the same position.
        /// </summary>
        private static readonly Regex partTypeRegex = new Regex("_(maxillary|mandibular|implant|ti-base|provisional|working-model|adjunctmodel|opposingmodel|pickupmodel|margin|opposing|adjunct|pickup|base|full-arch)(?:\\((?<number>[0-9]+)\\))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches "_t" followed by the teeth segment, captured as group 1: tooth numbers joined by
        /// "-", or a full-arch keyword such as "upperfullarch".
        /// </summary>
        private static readonly Regex teethRegex = new Regex("_t(\\d+(?:-\\d+)*|[a-z]*" + KnownConstants.FULLARCH_KEYWORD + ")", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Model-only subset used by ParseModel, without the implant, ti-base, provisional and base
        /// keywords.
        /// </summary>
        private static readonly Regex modelPartTypeRegex = new Regex("_(maxillary|mandibular|working-model|adjunctmodel|opposingmodel|pickupmodel|margin|opposing|adjunct|pickup|full-arch)(?:\\((?<number>[0-9]+)\\))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches only "_partial-fwk", optionally followed by "(n)".
        /// </summary>
        private static readonly Regex partialPartTypeRegex = new Regex("_(partial-fwk)(?:\\((?<number>[0-9]+)\\))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Optional marker just before the surgical guide suffix; it is stripped so the teeth
        /// search sees the name without it.
        /// </summary>
        private const string surgicalguide_mergedkeyword = "-merged";

        /// <summary>
        /// The suffix for the surgical guide files.
        /// </summary>
        private const string surgicalguide_marker = "_surgicalguide";

        public static ConstructionParseInfo Parse(string filename)
        {
            // GetFileNameWithoutExtension drops the directory and only the last extension, so
            // "case_t11_maxillary.stl.x" keeps ".stl" and passes the check below, while
            // "case_t11_maxillary.stl" loses it and yields null.
            filename = Path.GetFileNameWithoutExtension(filename);
            // Lowercasing makes the suffix checks and keyword tests below case-insensitive.
            filename = filename.ToLowerInvariant();
            if (!filename.EndsWith(".stl"))
            {
                return null;
            }

            // Drops the ".stl" that is left inside the stem.
            filename = filename.Substring(0, filename.Length - 4);
            Match match = partTypeRegex.Match(filename);

            string part = null;
            string teethSegment = null;
            List<int> teethNumber = new List<int>();
            bool fullarch = false;

            // When no part keyword is found, the result still comes back rather than null, with
            // Part null, no teeth and FullArch false.
            if (match.Success)
            {
                // The group named "1" is the keyword group, e.g. "maxillary", without the
                // underscore or the number.
                part = match.Groups["1"].Value;

                // remove the part from the end of the filename
                filename = filename.Substring(0, filename.Length - part.Length);

                // then extract the incremental number, not all parts have an incremental number
                string incrementalDigit = match.Groups["number"].Value;
                if (!string.IsNullOrEmpty(incrementalDigit))
                {
                    filename = filename.Substring(0, filename.Length - incrementalDigit.Length);
                }

                // our filename should end with an underscore
                filename = filename.Substring(0, filename.Length - 1);
                match = teethRegex.Match(filename); // we kind of assume the teeth segment exists...
                // Without a teeth segment, Teeth stays empty and FullArch stays false.
                if (match.Success)
                {
                    teethSegment = match.Groups["1"].Value;

                    // When the segment names a full arch, only one marker tooth is stored: 11 for
                    // the upper keyword, otherwise 31.
                    if (!teethSegment.ToLowerInvariant().Contains(KnownConstants.FULLARCH_KEYWORD))
                    {
                        string[] numbers = teethSegment.Split(new char[] { '-' });
                        // int.Parse throws OverflowException on a digit run too large for an int;
                        // the list is ordered by the extended tooth number, not by the raw value.
                        teethNumber = numbers.Select(t => int.Parse(t)).OrderBy(t => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(t)).ToList();
                    }
                    else
                    {
                        fullarch = true;
                        teethNumber.Add(teethSegment.ToLowerInvariant().Contains(KnownConstants.EXT_UPPER_FULLARCH) ? 11 : 31);
                    }
                }
            }

            return new ConstructionParseInfo { Part = part, Teeth = teethNumber, FullArch = fullarch };
        }

        public static ConstructionParseInfo ParseModel(string filename)
        {
            filename = Path.GetFileNameWithoutExtension(filename);
            filename = filename.ToLowerInvariant();
            // This is the opposite of Parse: a stem still ending in ".stl" is rejected, so a plain
            // "case_t11_maxillary.stl" is accepted once its single extension is dropped.
            if (filename.EndsWith(".stl"))
            {
                return null;
            }
            Match match = modelPartTypeRegex.Match(filename);

            string part = null;
            string teethSegment = null;
            List<int> teethNumber = new List<int>();
            bool fullarch = false;
            if (!match.Success)
            {
                // No model keyword gives null, unlike Parse.
                return null;
            }
            part = match.Groups["1"].Value;

            // remove the part from the end of the filename
            filename = filename.Substring(0, filename.Length - 1 - part.Length);
            match = teethRegex.Match(filename); // we kind of assume the teeth segment exists...
            // A part equal to KnownConstants.FULLARCH forces FullArch true even when the name
            // lists numbered teeth.
            bool isForceRequired = part.Equals(KnownConstants.FULLARCH, StringComparison.InvariantCultureIgnoreCase);
            if (match.Success)
            {
                teethSegment = match.Groups["1"].Value;

                if (!teethSegment.ToLowerInvariant().Contains(KnownConstants.FULLARCH_KEYWORD))
                {
                    string[] numbers = teethSegment.Split(new char[] { '-' });
                    teethNumber = numbers.Select(t => int.Parse(t)).OrderBy(t => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(t)).ToList();
                    fullarch = isForceRequired;
                }
                else
                {
                    fullarch = true;
                    teethNumber.Add(teethSegment.ToLowerInvariant().Contains(KnownConstants.EXT_UPPER_FULLARCH) ? 11 : 31);
                }
            }
            // A model name without a teeth segment yields null.
            if (!match.Success)
            {
                return null;
            }
            return new ConstructionParseInfo { Part = part, Teeth = teethNumber, FullArch = fullarch };
        }

        public static ConstructionParseInfo ParsePartial(string filename)
        {
            filename = Path.GetFileNameWithoutExtension(filename);
            filename = filename.ToLowerInvariant();
            // Uses the same double-extension rule as Parse.
            if (!filename.EndsWith(".stl"))
            {
                return null;
            }

            filename = filename.Substring(0, filename.Length - 4);
            Match match = partialPartTypeRegex.Match(filename);

            string part = null;
            string teethSegment = null;
            List<int> teethNumber = new List<int>();
            bool fullarch = false;
            if (!match.Success)
            {
                // A name without "_partial-fwk" yields null.
                return null;
            }

            part = match.Groups["1"].Value;
            // remove the part from the end of the filename
            filename = filename.Substring(0, filename.Length - 1 - part.Length);
            match = teethRegex.Match(filename); // we kind of assume the teeth segment exists...
            if (match.Success)
            {
                teethSegment = match.Groups["1"].Value;

                if (!teethSegment.ToLowerInvariant().Contains(KnownConstants.FULLARCH_KEYWORD))
                {
                    string[] numbers = teethSegment.Split(new char[] { '-' });
                    teethNumber = numbers.Select(t => int.Parse(t)).OrderBy(t => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(t)).ToList();
                }
                else
                {
                    fullarch = true;
                    teethNumber.Add(teethSegment.ToLowerInvariant().Contains(KnownConstants.EXT_UPPER_FULLARCH) ? 11 : 31);
                }
            }

            // A partial name without a teeth segment yields null.
            if (!match.Success)
            {
                return null;
            }
            return new ConstructionParseInfo { Part = part, Teeth = teethNumber, FullArch = fullarch };
        }

        public static ConstructionParseInfo ParseSurgicalGuide(string filename)
        {
            filename = Path.GetFileNameWithoutExtension(filename);
            filename = filename.ToLowerInvariant();
            // E.g. "case_t36-merged_surgicalguide.stl" becomes "case_t36-merged_surgicalguide"
            // above and passes this check.
            if (!filename.EndsWith(surgicalguide_marker))
            {
                return null;
            }

            filename = filename.Substring(0, filename.Length - surgicalguide_marker.Length);
            if (filename.EndsWith(surgicalguide_mergedkeyword))
            {
                // Continuing the example, this leaves "case_t36", whose teeth segment gives [36].
                filename = filename.Substring(0, filename.Length - surgicalguide_mergedkeyword.Length);
            }

            string teethSegment = null;
            List<int> teethNumber = new List<int>();
            bool fullarch = false;

            Match match = teethRegex.Match(filename);
            // Teeth are optional here; without them the result still comes back, with an empty
            // list.
            if (match.Success)
            {
                teethSegment = match.Groups["1"].Value;

                if (!teethSegment.ToLowerInvariant().Contains(KnownConstants.FULLARCH_KEYWORD))
                {
                    string[] numbers = teethSegment.Split(new char[] { '-' });
                    teethNumber = numbers.Select(t => int.Parse(t)).OrderBy(t => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(t)).ToList();
                }
                else
                {
                    fullarch = true;
                    teethNumber.Add(teethSegment.ToLowerInvariant().Contains(KnownConstants.EXT_UPPER_FULLARCH) ? 11 : 31);
                }
            }

            // Part is the marker without its leading "_", i.e. "surgicalguide".
            return new ConstructionParseInfo { Part = surgicalguide_marker.Substring(1), Teeth = teethNumber, FullArch = fullarch };
        }
    }

    /// <summary>
    /// Holds what the parsers extracted; Teeth holds either tooth numbers or, when FullArch is set,
    /// one marker tooth (11 or 31).
    /// </summary>
    public class ConstructionParseInfo
    {
        public string Part
        {
            get;
            set;
        }
        public List<int> Teeth
        {
            get;
            set;
        }
        public bool FullArch
        {
            get;
            set;
        }

        /// <summary>
        /// True when any tooth is below 30, so the full-arch marker 11 reads as upper and 31 as
        /// lower; null or empty Teeth gives false.
        /// </summary>
        public bool IsUpper
        {
            get
            {
                if (Teeth != null)
                {
                    return Teeth.Any(i => i < 30);
                }
                return false;
            }
        }

        public string Id
        {
            get
            {
                // Full arches get a translated upper or lower tag chosen by IsUpper; all other
                // results get the teeth summary.
                if (FullArch)
                {
                    return IsUpper ? DentalConfig.ConfigBase.Translation["StlTag.Upper"] : DentalConfig.ConfigBase.Translation["StlTag.Lower"];
                }

                return GenerateTeethInfo(Teeth);
            }
        }

        /// <summary>
        /// Sorts by extended tooth number and converts each tooth to its display form.
        /// </summary>
        public static string GenerateTeethInfo(List<int> ids)
        {
            List<string> strTeethNumbers = ids.OrderBy(i => dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(i)).Select(i => DentalConfig.I18nProvider.GetToothNumberForDisplay(i)).ToList();
            // Three or more teeth collapse to "first - last", two give "a,b", one gives just
            // itself, and none gives an empty string.
            if (strTeethNumbers.Count > 2)
            {
                return strTeethNumbers[0] + " - " + strTeethNumbers[strTeethNumbers.Count - 1];
            }
            else
            {
                return string.Join(",", strTeethNumbers);
            }
        }
    }
}
