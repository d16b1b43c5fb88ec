/*
 * Click callback receiving the material block entry whose CNC is shown.
 */
namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    public delegate void NestingMaterialBlockShowCNCClickEvent(MaterialBlockLibraryEntry e);
}
