// Stand-in for the CAD host's DentalProcessors.Load2DImageProcessor, which loads and cuts 2D images.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class Load2DImageProcessor : IProcessor
    {
        // The texture coordinate set of the image.
        public int TextureCoordIndex { get; set; }

        // Loads the image file as an image part of the processor's scene and returns it (decoding the pixels is the host's).
        public Image2DPart LoadImage(string fileName)
        {
            Image2DPart image = DentalData.SmileDesign.FeatureDetection.Image2DManager.LoadImage2DByFilename(GetScene(), fileName);
            GetScene()?.AddObject(image);
            return image;
        }

        // A cut of an image: the cut is the child of the image it was cut from.
        public void addParentChildRelationship(Image2DPart parent, Image2DPart child)
        {
            child.ParentImage = parent;
        }
    }
}
