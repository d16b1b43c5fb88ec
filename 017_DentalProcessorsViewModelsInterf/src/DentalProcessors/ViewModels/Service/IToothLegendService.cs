/*
 * Maps a reconstruction type to the System.Drawing color and display name the tooth legend uses.
 */
using DentalData;
using System.Drawing;

namespace DentalProcessors.ViewModels.Service;

public interface IToothLegendService
{
    Color GetReconstructionColor(ReconstructionType type);
    string GetReconstructionDisplayName(ReconstructionType type);
}
