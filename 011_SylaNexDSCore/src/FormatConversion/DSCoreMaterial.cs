/*
 * Material wrapper that keeps the internal name and takes its display name from a translation
 * keyed by that name.
 */
using DentalConfig;
using SylaNex.Import.Common.Model;

namespace SylaNex.DSCore.FormatConversion
{
    internal class DSCoreMaterial : IMaterial
    {
        public DSCoreMaterial(string internalName)
        {
            Name = internalName;
            string displayName = string.Empty;
            // A missing ScanImport06.Notes.MaterialNames.Value.<name> translation falls back to
            // the internal name, so an untranslated name X is displayed as X.
            if (ConfigBase.Translation.TryTranslate($"ScanImport06.Notes.MaterialNames.Value.{internalName}", ref displayName))
            {
                DisplayName = displayName;
            }
            else
            {
                DisplayName = internalName;
            }
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }

    }
}
