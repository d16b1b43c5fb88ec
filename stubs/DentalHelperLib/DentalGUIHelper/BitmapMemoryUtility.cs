// Stand-in for the CAD host's DentalGUIHelper.BitmapMemoryUtility: tells the garbage collector about a bitmap's unmanaged memory.
using System.Windows.Media.Imaging;

namespace DentalGUIHelper
{
    public static class BitmapMemoryUtility
    {
        public static void AddMemoryPressure(BitmapSource bitmap, long bytesAllocated)
        {
            GC.AddMemoryPressure(bytesAllocated);
        }
    }
}
