/*
 * Builds case-insensitive string sets from two application settings. For each one, a non-empty
 * semicolon-separated override string takes precedence; otherwise the setting's default collection
 * is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;

namespace SylaNex.AIFeatures.Utilities;

internal static class ApplicationSettingsExtensions
{
    public static IReadOnlySet<string> AIDesignNonEligibleReconstructions( this ApplicationSettingsDB settings )
    {
        IEnumerable<string> fieldsDefinitions;
        if(!string.IsNullOrEmpty(settings.AIDesignNonEligibleReconstructionsOverride) )
        {
            // Pieces are trimmed and empty pieces are dropped, so " a; B ;;c" yields the three
            // entries a, B and c.
            fieldsDefinitions = settings.AIDesignNonEligibleReconstructionsOverride.Split( [';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
        }
        else
        {
            fieldsDefinitions = settings.AIDesignNonEligibleReconstructionsDefault;
        }

        // Ordinal case-insensitive comparison makes "Crown" and "CROWN" the same entry, so such
        // duplicates collapse into one.
        return fieldsDefinitions.ToHashSet( StringComparer.OrdinalIgnoreCase );
    }
    public static IReadOnlySet<string> AIDesignQualifiedImplantTypes( this ApplicationSettingsDB settings )
    {
        IEnumerable<string> fieldsDefinitions;
        if( !string.IsNullOrEmpty( settings.AIDesignQualifiedImplantTypesOverride ) )
        {
            fieldsDefinitions = settings.AIDesignQualifiedImplantTypesOverride.Split( [';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );
        }
        else
        {
            fieldsDefinitions = settings.DefaultAIDesignQualifiedImplantTypes;
        }

        return fieldsDefinitions.ToHashSet( StringComparer.OrdinalIgnoreCase );
    }
}
