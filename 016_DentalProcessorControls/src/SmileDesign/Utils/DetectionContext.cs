using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign.FeatureDetection;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// The face features found on a registration image.
    /// </summary>
    public class DetectionContext
    {
        /// <summary>
        /// The two mouth corners of a detected mouth.
        /// </summary>
        public class Mouth
        {
            public Vec3 LeftMouthCorner { get; set; }

            public Vec3 RightMouthCorner { get; set; }
        }

        private readonly FaceFeatureDetector _detector;
        private readonly Func<Image2DPart> _smileImage;
        private readonly Func<Image2DPart> _retractedImage;
        private FaceFeatures _smileFeatures;
        private FaceFeatures _retractedFeatures;

        /// <summary>
        /// The context of the smile and retracted photos the view currently holds; features are
        /// detected once per photo and kept until the photo is rotated.
        /// </summary>
        public DetectionContext(FaceFeatureDetector detector, Func<Image2DPart> smileImage, Func<Image2DPart> retractedImage)
        {
            _detector = detector;
            _smileImage = smileImage;
            _retractedImage = retractedImage;
        }

        private FaceFeatures SmileFeatures => _smileFeatures ??= Detect(_smileImage());

        private FaceFeatures RetractedFeatures => _retractedFeatures ??= Detect(_retractedImage());

        private FaceFeatures Detect(Image2DPart image)
        {
            if (image == null)
                throw new ImageFeatureException("No image to detect features on.");
            return _detector.Detect(image);
        }

        /// <summary>
        /// A rotated photo has other pixel positions, so its features are detected anew.
        /// </summary>
        public void NotifyRotationChanged(bool smileImage)
        {
            if (smileImage)
                _smileFeatures = null;
            else
                _retractedFeatures = null;
        }

        /// <summary>
        /// The matrix that maps the retracted photo's pixels onto the smile photo's, taken from the
        /// two mouth corners of each: a rotation and uniform scale in the image plane followed by a
        /// translation (in pixels, row 3 as in the host's layout).
        /// </summary>
        public Matrix4 GetAlignmentMatrix()
        {
            return GetAlignmentMatrix(RetractedFeatures.LeftMouthCorner, RetractedFeatures.RightMouthCorner, SmileFeatures.LeftMouthCorner, SmileFeatures.RightMouthCorner);
        }

        internal static Matrix4 GetAlignmentMatrix(Vec3 fromLeft, Vec3 fromRight, Vec3 toLeft, Vec3 toRight)
        {
            Vec3 from = fromRight - fromLeft;
            Vec3 to = toRight - toLeft;
            if (from.Length == 0 || to.Length == 0)
                throw new ImageFeatureException("The mouth corners coincide.");
            double angle = Math.Atan2(to.y, to.x) - Math.Atan2(from.y, from.x);
            double scale = to.Length / from.Length;
            Matrix4 rotationScale = Matrix4.Rotation(Vec3.AxisZ, angle) * Matrix4.Scaling(new Vec3(scale, scale, 1));
            Vec3 moved = rotationScale * fromLeft;
            return Matrix4.Translation(toLeft - moved) * rotationScale;
        }

        /// <summary>
        /// The mouth corners of the smile photo, placed on the photo in the scene.
        /// </summary>
        public Mouth GetMouth()
        {
            Image2DPart image = _smileImage();
            return new Mouth
            {
                LeftMouthCorner = PixelToWorld(image, SmileFeatures.LeftMouthCorner),
                RightMouthCorner = PixelToWorld(image, SmileFeatures.RightMouthCorner)
            };
        }

        public Vec3 GetLeftEye()
        {
            return PixelToWorld(_smileImage(), SmileFeatures.LeftEye);
        }

        public Vec3 GetRightEye()
        {
            return PixelToWorld(_smileImage(), SmileFeatures.RightEye);
        }

        /// <summary>
        /// A pixel of the photo on the photo's plane in the scene: pixels are scaled by the photo's
        /// extent over its pixel size, as the registration scales the detected translation.
        /// </summary>
        internal static Vec3 PixelToWorld(Image2DPart image, Vec3 pixel)
        {
            var texture = image.GetTexture(0);
            Vec3 extends = image.BoundingBoxLocal.Extends;
            Vec3 local = new Vec3(pixel.x * extends.x / texture.Width, pixel.y * extends.y / texture.Height, 0);
            return image.MatrixToWorld * local;
        }
    }
}
