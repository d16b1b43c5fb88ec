/*
 * Re-declares the chip's shown text with a setter, so the text of a filter chip can be assigned.
 */
using DentalProcessors.ViewModels.Interface.Selection;
using DentalConfig.ComponentModel;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IConfigFilterChipViewModel : IChipViewModel
{
    string DisplayInformation { get; set; }
}
