using System.Drawing;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface;

//The legend (which is a must have part shortly after offset) might use other colors and labels
//for its entries than the 3d viewer itself and this interface allows the legend as well as
//the viewer (in case we eventually want to reflect this in he viewer) to use the same colors
public interface IToothWithLegendViewModel : IViewModelWithModel
{
    /// <summary>
    /// This is System.Drawing.Color, not the WPF media colour, so WPF bindings need a converter to
    /// a colour or brush.
    /// </summary>
    Color ReconstructionColor { get; }
    string ReconstructionTypeString { get; }
    /// <summary>
    /// There are two tooth number strings, one formatted for display and one plain; keep both in
    /// step.
    /// </summary>
    string ToothNumberForDisplay { get; }
    string ToothNumberAsString { get; }
}
