/*
 * Declares a disposable bar split denture design model: a read-only tooth list, an editable spline
 * curve with a closed-curve flag, and a bar edit viewer object.
 */
namespace DentalProcessors.Models.Interface.BarSplitDenture;

public interface IBarSplitDentureDesignModel : IDisposable
{
    bool DesignCouldBePossible();

    IReadOnlyList<Tooth> Teeth { get; }
    bool HasClosedSplineCurve { get; }
    SplineCurveDrawingInterface SplineCurve { get; set; }
    ViewerObject BarEditInterface { get; set; }
}
