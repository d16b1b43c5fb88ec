// Stand-in for the CAD host's DentalHelperLib.WebGLWriteResult: the result of a web (WebGL) export.
namespace DentalHelperLib
{
    public class WebGLWriteResult
    {
    }
}
