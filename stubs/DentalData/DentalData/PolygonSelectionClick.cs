// Stand-in for the CAD host's DentalData.PolygonSelectionClick, one click of a polygon selection on a 2D image.
namespace DentalData;

public class PolygonSelectionClick
{
    // The ray through the clicked point into the scene.
    public DentalBaseDotNet.Ray ClickRay { get; set; }
}
