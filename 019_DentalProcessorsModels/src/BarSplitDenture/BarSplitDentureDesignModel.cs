/*
 * Holds the teeth for one bar split denture design, plus a spline curve and a viewer object that
 * are assigned from outside. The constructor may narrow the teeth with the same helper check that
 * DesignCouldBePossible applies, and Dispose releases the spline curve.
 */
using DentalData;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalData.Config;
using EnumerableExtensions;
using DentalProcessors.Models.Interface.BarSplitDenture;

namespace DentalProcessors.Models.BarSplitDenture;

public class BarSplitDentureDesignModel : IBarSplitDentureDesignModel, IDisposable
{
    public BarSplitDentureDesignModel(IEnumerable<Tooth> teeth)
    {
        // This runs before filtering, so if the filter drops every tooth the list ends up empty
        // without an exception, and DesignCouldBePossible then returns false.
        if (teeth.IsNullOrEmpty())
        {
            throw new ArgumentException("Teeth collection cannot be null or empty", nameof(teeth));
        }

        if(ApplicationSettings.BarSplitDentureForceTeethToInputWaxup)
        {
            teeth = teeth.Where(t => BarDesignHelper.SplitBarDesignCurveDrawingCouldBePossibleWithCurrentParts(t));
        }

        Teeth = teeth.ToList();
    }

    public bool DesignCouldBePossible()
    {
        var tempTeeth = Teeth;

        if (tempTeeth == null)
        {
            return false;
        }

        if(tempTeeth.Any(t => BarDesignHelper.SplitBarDesignCurveDrawingCouldBePossibleWithCurrentParts(t)))
        {
            return true;
        }

        return false;
    }

    public IReadOnlyList<Tooth> Teeth { get; init; }

    public void Dispose()
    {
        var tempSplineCurve = SplineCurve;
        if (tempSplineCurve != null)
        {
            tempSplineCurve.Dispose();
            SplineCurve = null;
        }
    }

    public bool HasClosedSplineCurve
    {
        // A closed curve counts only once it has three or more control points.
        get => SplineCurve != null && SplineCurve.ControlPointCount >= 3 && SplineCurve.ClosedSpline;
    }

    public SplineCurveDrawingInterface SplineCurve { get; set; }

    public ViewerObject BarEditInterface { get; set; }
}
