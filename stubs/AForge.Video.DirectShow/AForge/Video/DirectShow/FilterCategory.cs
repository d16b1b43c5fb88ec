// Stand-in for AForge.Video.DirectShow.FilterCategory: DirectShow device category ids.
namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }
}
