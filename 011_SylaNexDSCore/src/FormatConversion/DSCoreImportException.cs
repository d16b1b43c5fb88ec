using System;

namespace SylaNex.DSCore.FormatConversion;

/// <summary>
/// Base class for exceptions that occurred during data conversion.
/// </summary>
public class DSCoreImportException : Exception
{
    /// <summary>
    /// Common base so callers can catch any conversion failure with a single handler.
    /// </summary>
    public DSCoreImportException()
    {
    }
    public DSCoreImportException(string message) : base(message)
    {
    }
}

/// <summary>
/// Thrown if there are no materials that are available.
/// </summary>
public class DSCoreImportNoAvailableMaterialException : DSCoreImportException
{
    public DSCoreImportNoAvailableMaterialException(string message) : base(message)
    {
    }
}

/// <summary>
/// Thrown if a given name identifies a material less uniquely than required.
/// </summary>
public class DSCoreImportNonUniqueMaterialException : DSCoreImportException
{
    public DSCoreImportNonUniqueMaterialException(string message) : base(message)
    {
    }
}
