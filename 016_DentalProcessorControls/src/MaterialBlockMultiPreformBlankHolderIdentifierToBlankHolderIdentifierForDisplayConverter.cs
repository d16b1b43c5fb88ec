/*
 * A binding converter that turns a blank holder identifier into translated display text. On first
 * use it builds a map from each identifier to its display name, gathered from the material block
 * types of the nesting provider, and caches the map per converter instance. Later conversions
 * reuse that map. An identifier with a mapped display name is translated through that name, and
 * any other identifier is translated as itself. Conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;
using DentalProcessors;
using DentalNesting;

namespace DentalProcessorControls
{
    public class MaterialBlockMultiPreformBlankHolderIdentifierToBlankHolderIdentifierForDisplayConverter : IValueConverter
    {
        /// <summary>
        /// This map stays null until the first non-empty conversion and is never rebuilt after
        /// that. Later changes to material blocks or to the integration flag are therefore not seen
        /// by this instance.
        /// </summary>
        private Dictionary<string, string> _AvailableBlankHolderIdentifiersForDisplay;

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string input = (string)value;

            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            if (_AvailableBlankHolderIdentifiersForDisplay == null)
            {
                _AvailableBlankHolderIdentifiersForDisplay = GetAvailableBlankHolderIdentifiersForDisplay();
            }

            // For example, with H1 mapped to "Holder 1", input H1 returns Translation["Holder 1"],
            // while an unmapped H2 returns Translation["H2"].
            if (_AvailableBlankHolderIdentifiersForDisplay != null && _AvailableBlankHolderIdentifiersForDisplay.ContainsKey(input) && !string.IsNullOrEmpty(_AvailableBlankHolderIdentifiersForDisplay[input]))
            {
                return ConfigBase.Translation[_AvailableBlankHolderIdentifiersForDisplay[input]];
            }

            return ConfigBase.Translation[input];
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because writing back throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gathers all material type descriptors available and extracts the BlankHolderIdentifiers from the Preforms
        /// </summary>
        private Dictionary<string, string> GetAvailableBlankHolderIdentifiersForDisplay()
        {
            var blankHolderIdentifiers = new Dictionary<string, string>();

            // When integration is off, or when there is no provider or no list, the map stays
            // empty, and that empty map is what gets cached.
            if (ProstheticToothModelEditor.UseNestingIntegration && Nesting.MaterialBlockTypeProvider?.MaterialBlockList != null)
            {
                foreach (var materialTypeDescriptor in Nesting.MaterialBlockTypeProvider.MaterialBlockList)
                {
                    foreach (var materialBlockMultiPreform in materialTypeDescriptor.MaterialBlockMultiPreforms)
                    {
                        var blankHolderIdentifier = materialBlockMultiPreform.BlankHolderIdentifier;
                        // Empty identifiers are skipped, and the first preform seen for an
                        // identifier wins. For example, preforms (H1, "Holder 1") then (H1,
                        // "Other") map H1 to "Holder 1".
                        if (!string.IsNullOrEmpty(blankHolderIdentifier) && !blankHolderIdentifiers.ContainsKey(blankHolderIdentifier))
                        {
                            var blankHolderIdentifierForDisplay = materialBlockMultiPreform.BlankHolderIdentifierForDisplay;
                            // Falling back to the identifier means every stored display value is
                            // non-empty.
                            if (string.IsNullOrEmpty(blankHolderIdentifierForDisplay))
                            {
                                blankHolderIdentifierForDisplay = blankHolderIdentifier;
                            }
                            blankHolderIdentifiers[blankHolderIdentifier] = blankHolderIdentifierForDisplay;
                        }
                    }
                }
            }

            return blankHolderIdentifiers;
        }
    }
}
