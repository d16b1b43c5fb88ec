using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;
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

            /// <summary>
            /// The outline of the lips in world coordinates, closed: the left corner, three points along the upper lip, the
            /// right corner and three points back along the lower lip.
            /// </summary>
            public List<Vec3> Vertices { get; set; }
        }

        private readonly FaceFeatureDetector _detector;
        private Func<Image2DPart> _smileImage;
        private Func<Image2DPart> _retractedImage;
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

        /// <summary>
        /// Creates the detector in the background.
        /// </summary>
        public static Task<DetectionContext> CreateDetector()
        {
            return Task.Run(() => new DetectionContext(new FaceFeatureDetector(), null, null));
        }

        private static Task<DetectionContext> _instance;

        /// <summary>
        /// The smile design's detection context once it is created; null before.
        /// </summary>
        public static DetectionContext InstanceIfCreated => _instance != null && _instance.IsCompletedSuccessfully ? _instance.Result : null;

        /// <summary>
        /// The smile design's one detection context, created in the background on the first call.
        /// </summary>
        public static Task<DetectionContext> GetOrCreateInstance()
        {
            return _instance ??= CreateDetector();
        }

        /// <summary>
        /// Sets the retracted photo the features are detected on. The reason names the caller in the session log.
        /// </summary>
        public Task SetRetracted(Image2DPart image, CancellationToken token, string reason)
        {
            token.ThrowIfCancellationRequested();
            ErrorReporting.AddSessionEvent("DetectionContext.SetRetracted(" + reason + ")");
            _retractedImage = () => image;
            _retractedFeatures = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forgets the photo and its features when it leaves the smile design.
        /// </summary>
        public void RemoveImage(ToothPart part)
        {
            if (part != null && part == _smileImage?.Invoke())
            {
                _smileImage = null;
                _smileFeatures = null;
            }
            if (part != null && part == _retractedImage?.Invoke())
            {
                _retractedImage = null;
                _retractedFeatures = null;
            }
        }

        public Task<Vec3> GetLeftEye(CancellationToken token, string reason)
        {
            ErrorReporting.AddSessionEvent("DetectionContext.GetLeftEye(" + reason + ")");
            return Task.Run(GetLeftEye, token);
        }

        public Task<Vec3> GetRightEye(CancellationToken token, string reason)
        {
            ErrorReporting.AddSessionEvent("DetectionContext.GetRightEye(" + reason + ")");
            return Task.Run(GetRightEye, token);
        }

        /// <summary>
        /// Sets the smile photo the mouth is looked for on. The reason names the caller in the session log.
        /// </summary>
        public Task SetSmile(Image2DPart image, CancellationToken token, string reason)
        {
            token.ThrowIfCancellationRequested();
            ErrorReporting.AddSessionEvent("DetectionContext.SetSmile(" + reason + ")");
            _smileImage = () => image;
            _smileFeatures = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Finds the lips on the smile photo: the pixels redder than the skin around them (by the share of red in red and
        /// green, split from the rest with Otsu's threshold), of which the largest connected region is taken. Throws when no
        /// smile photo with a texture is set or no lips are found.
        /// </summary>
        public Task<Mouth> GetMouth(CancellationToken token, string reason)
        {
            ErrorReporting.AddSessionEvent("DetectionContext.GetMouth(" + reason + ")");
            Image2DPart image = _smileImage?.Invoke();
            return Task.Run(() => DetectMouth(image, token), token);
        }

        private static Mouth DetectMouth(Image2DPart image, CancellationToken token)
        {
            Texture texture = image?.GetTexture(0);
            if (texture == null || texture.Width == 0 || texture.Height == 0)
            {
                throw new InvalidOperationException("No smile image to detect the mouth on.");
            }
            int width = texture.Width;
            int height = texture.Height;

            // Red share of red and green in 0..255; -1 for pixels too dark to tell.
            int[] redShare = new int[width * height];
            int[] histogram = new int[256];
            int counted = 0;
            for (int y = 0; y < height; y++)
            {
                token.ThrowIfCancellationRequested();
                for (int x = 0; x < width; x++)
                {
                    uint argb = texture.GetPixel(x, y);
                    int r = (int)((argb >> 16) & 0xFF);
                    int g = (int)((argb >> 8) & 0xFF);
                    int b = (int)(argb & 0xFF);
                    int share = -1;
                    if (r + g + b >= 60)
                    {
                        share = r * 255 / (r + g);
                        histogram[share]++;
                        counted++;
                    }
                    redShare[y * width + x] = share;
                }
            }
            int threshold = OtsuThreshold(histogram, counted);

            // Largest 4-connected region of lip pixels.
            bool[] visited = new bool[width * height];
            List<int> largest = new List<int>();
            Queue<int> queue = new Queue<int>();
            for (int start = 0; start < redShare.Length; start++)
            {
                if (visited[start] || redShare[start] <= threshold)
                {
                    continue;
                }
                token.ThrowIfCancellationRequested();
                List<int> region = new List<int>();
                visited[start] = true;
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    region.Add(i);
                    int x = i % width;
                    int y = i / width;
                    foreach (int n in new[] { x > 0 ? i - 1 : -1, x < width - 1 ? i + 1 : -1, y > 0 ? i - width : -1, y < height - 1 ? i + width : -1 })
                    {
                        if (n >= 0 && !visited[n] && redShare[n] > threshold)
                        {
                            visited[n] = true;
                            queue.Enqueue(n);
                        }
                    }
                }
                if (region.Count > largest.Count)
                {
                    largest = region;
                }
            }
            if (largest.Count == 0)
            {
                throw new InvalidOperationException("No lips found on the smile image.");
            }

            // Top and bottom row of the region in each column.
            int minX = largest.Min(i => i % width);
            int maxX = largest.Max(i => i % width);
            int[] top = Enumerable.Repeat(int.MaxValue, width).ToArray();
            int[] bottom = Enumerable.Repeat(-1, width).ToArray();
            foreach (int i in largest)
            {
                int x = i % width;
                int y = i / width;
                top[x] = Math.Min(top[x], y);
                bottom[x] = Math.Max(bottom[x], y);
            }

            Vec3 left = ToWorld(image, texture, minX, (top[minX] + bottom[minX]) * 0.5);
            Vec3 right = ToWorld(image, texture, maxX, (top[maxX] + bottom[maxX]) * 0.5);
            List<Vec3> upper = new List<Vec3>();
            List<Vec3> lower = new List<Vec3>();
            for (int k = 1; k <= 3; k++)
            {
                int x = NearestColumnWithLip(bottom, minX + (maxX - minX) * k / 4, minX, maxX);
                upper.Add(ToWorld(image, texture, x, top[x]));
                lower.Add(ToWorld(image, texture, x, bottom[x]));
            }
            List<Vec3> vertices = new List<Vec3> { left };
            vertices.AddRange(upper);
            vertices.Add(right);
            lower.Reverse();
            vertices.AddRange(lower);
            return new Mouth { LeftMouthCorner = left, RightMouthCorner = right, Vertices = vertices };
        }

        /// <summary>
        /// The threshold that best splits the histogram into two classes (the largest variance between them); the values
        /// above it form the upper class.
        /// </summary>
        private static int OtsuThreshold(int[] histogram, int total)
        {
            double sum = 0;
            for (int i = 0; i < histogram.Length; i++)
            {
                sum += i * (double)histogram[i];
            }
            double sumBelow = 0;
            int countBelow = 0;
            // Without two classes (one colour only) nothing lies above the threshold.
            double bestVariance = 0;
            int best = histogram.Length - 1;
            for (int t = 0; t < histogram.Length; t++)
            {
                countBelow += histogram[t];
                if (countBelow == 0)
                {
                    continue;
                }
                int countAbove = total - countBelow;
                if (countAbove == 0)
                {
                    break;
                }
                sumBelow += t * (double)histogram[t];
                double meanBelow = sumBelow / countBelow;
                double meanAbove = (sum - sumBelow) / countAbove;
                double variance = (double)countBelow * countAbove * (meanBelow - meanAbove) * (meanBelow - meanAbove);
                if (variance > bestVariance)
                {
                    bestVariance = variance;
                    best = t;
                }
            }
            return best;
        }

        private static int NearestColumnWithLip(int[] bottom, int x, int minX, int maxX)
        {
            for (int d = 0; d <= maxX - minX; d++)
            {
                if (x - d >= minX && bottom[x - d] >= 0)
                {
                    return x - d;
                }
                if (x + d <= maxX && bottom[x + d] >= 0)
                {
                    return x + d;
                }
            }
            return minX;
        }

        /// <summary>
        /// The world point of a pixel centre: the image covers its bounding box, row 0 at the top.
        /// </summary>
        private static Vec3 ToWorld(Image2DPart image, Texture texture, double x, double y)
        {
            OBox3 box = image.BoundingBox;
            double u = 2.0 * (x + 0.5) / texture.Width - 1.0;
            double v = 1.0 - 2.0 * (y + 0.5) / texture.Height;
            return box.Center + box.GetAxis(0) * u + box.GetAxis(1) * v;
        }
    }
}
