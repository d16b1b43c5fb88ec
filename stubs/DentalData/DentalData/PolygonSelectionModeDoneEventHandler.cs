// Stand-in for the CAD host's DentalData.PolygonSelectionModeDoneEventHandler: a selection polygon in the viewer was closed or changed.
namespace DentalData;

public delegate void PolygonSelectionModeDoneEventHandler(object sender, EventArgs e);
