// Stand-in for AForge.Video.DirectShow.FilterInfoCollection: the devices of a category; no DirectShow here, so none are found.
using System.Collections;

namespace AForge.Video.DirectShow
{
    public class FilterInfoCollection : CollectionBase
    {
        public FilterInfoCollection(Guid category)
        {
        }

        public FilterInfo this[int index] => (FilterInfo)InnerList[index];
    }
}
