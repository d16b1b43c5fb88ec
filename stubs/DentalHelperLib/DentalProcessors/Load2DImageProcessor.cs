// Stand-in for the CAD host's DentalProcessors.Load2DImageProcessor, which loads and cuts 2D images.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class Load2DImageProcessor : IProcessor
    {
        // The texture coordinate set of the image.
        public int TextureCoordIndex { get; set; }

        // A cut of an image: the cut is the child of the image it was cut from.
        public void addParentChildRelationship(Image2DPart parent, Image2DPart child)
        {
            child.ParentImage = parent;
        }
    }
}
