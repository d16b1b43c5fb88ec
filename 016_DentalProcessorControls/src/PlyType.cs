/*
 * Flag values combine by OR; for example, Standard|Treat equals 0x05.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using System;

    [Flags]
    public enum PlyType
    {
        None = 0x00,
        Standard = 0x01,
        DataLabeling = 0x02,
        Treat = 0x04
    }
}
