/*
 * Keeps, for each shortname, the hashes of the images registered under it, and reports when the
 * same image has been registered more than once under one shortname. Both public methods hash the
 * image with an MD5-based generator created once per instance.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.Utility
{
    // this utility class is used to recognize duplicate shortnames



    internal class UniqueLibHelper
    {
        /// <summary>
        /// Hash lists keep repeated entries; those repeats are what CheckForDuplicates counts.
        /// </summary>
        private Dictionary<string, List<string> > knownShortnamesWithChecker;

        private ImageHashGenerator hashGen;

        public UniqueLibHelper()
        {
            knownShortnamesWithChecker = new Dictionary<string, List<string> >();

            MD5 md5Hash = MD5.Create();
            hashGen = new ImageHashGenerator(md5Hash);
        }

        public void AddLibrary(string shortname, BitmapImage image)
        {
            if (shortname == null || image == null)
            {
                // A null shortname or image throws in both methods.
                throw new ArgumentException();
            }
            string key = hashGen.CalculateHash(image);
            if (!knownShortnamesWithChecker.ContainsKey(shortname))
            {
                //add new shortname
                knownShortnamesWithChecker.Add(shortname, new List<string>());
                knownShortnamesWithChecker[shortname].Add(key);
            } else
            {
                //add to existing list
                knownShortnamesWithChecker[shortname].Add(key);
            } 
        }

        public bool CheckForDuplicates(string shortname, BitmapImage image)
        {
            if (shortname == null || image == null)
            {
                throw new ArgumentException();
            }
            string stringHash = hashGen.CalculateHash(image);

            if (!knownShortnamesWithChecker.ContainsKey(shortname)) { 
                return false;
            }
            // Does not add the image, so the check only finds repeats made through AddLibrary:
            // registering the same image twice under a shortname gives a count of 2 and true, and
            // registering it once gives false.
            return knownShortnamesWithChecker[shortname].Count(x => x.Equals(stringHash, StringComparison.Ordinal)) > 1;
        }

    }


    
}
