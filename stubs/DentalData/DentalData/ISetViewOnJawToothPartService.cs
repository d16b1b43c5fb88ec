// Stand-in for the CAD host's DentalData.ISetViewOnJawToothPartService: sets the scene's view onto jaw parts.
using DentalBaseDotNet;

namespace DentalData;

public interface ISetViewOnJawToothPartService
{
    void SetTiltedFrontView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 up, Vec3 right, double tiltAngleInRadians);
    void SetViewAxes(Scene scene, Vec3[] viewAxes);
    void ZoomToObjects(Scene scene, List<ToothPart> objects);
}
