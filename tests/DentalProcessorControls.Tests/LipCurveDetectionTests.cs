/*
 * Runs the smile-design detector on synthetic photos: one plain color, with or without a filled
 * ellipse of a second color, mapped onto a 20 by 10 world box. Detection has to go in the order
 * CreateDetector, SetSmile, GetMouth. The tests compare the mouth corners and outline vertices
 * with the ellipse converted to world units, and check that a photo without lips, or an image with
 * no texture, throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalData;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.Tests
{
    public class LipCurveDetectionTests
    {
        private const uint Skin = 0xFFDCAA8C;
        private const uint Lip = 0xFFB43C46;

        // A 200 x 100 photo covering x -10..10 and y -5..5; the lips an ellipse around pixel (100, 60), 40 by 12 pixels.
        private static Image2DPart Photo(bool withLips)
        {
            // Pixels are stored row by row, so pixel (x, y) is at index y × 200 + x.
            uint[] pixels = new uint[200 * 100];
            for (int y = 0; y < 100; y++)
            {
                for (int x = 0; x < 200; x++)
                {
                    // Normalised ellipse coordinates: a value of 1 or less is inside, so the lips
                    // cover columns 60 to 140 and rows 48 to 72.
                    double dx = (x - 100) / 40.0, dy = (y - 60) / 12.0;
                    pixels[y * 200 + x] = withLips && dx * dx + dy * dy <= 1 ? Lip : Skin;
                }
            }
            // The half-axes are 10 and 5 around the origin, so one pixel is 0.1 world units; x =
            // (column + 0.5) × 0.1 − 10, and y = −((row + 0.5) × 0.1 − 5) because rows grow
            // downwards.
            Image2DPart image = new Image2DPart { BoundingBox = new OBox3(Vec3.Zero, new Vec3(10, 0, 0), new Vec3(0, 5, 0), Vec3.Zero) };
            image.SetTexture(0, true, new Texture(200, 100, 2, pixels));
            return image;
        }

        private static async Task<DetectionContext.Mouth> DetectAsync(Image2DPart image)
        {
            // A detector must get the photo through SetSmile before GetMouth can return a mouth.
            DetectionContext context = await DetectionContext.CreateDetector();
            await context.SetSmile(image, CancellationToken.None, "test");
            return await context.GetMouth(CancellationToken.None, "test");
        }

        [Fact]
        public async Task LipCurve_FollowsTheLipsOnThePhoto()
        {
            DetectionContext.Mouth mouth = await DetectAsync(Photo(withLips: true));

            // Corners at pixel columns 60 and 140, row 60.
            Assert.Equal(-3.95, mouth.LeftMouthCorner.X, 0.15);
            Assert.Equal(4.05, mouth.RightMouthCorner.X, 0.15);
            Assert.Equal(-1.05, mouth.LeftMouthCorner.Y, 0.15);
            // The outline has eight points: the corners at 0 and 4, the upper lip at 1 to 3, and
            // the lower lip back at 5 to 7.
            Assert.Equal(8, mouth.Vertices.Count);
            Assert.Equal(mouth.LeftMouthCorner, mouth.Vertices[0]);
            Assert.Equal(mouth.RightMouthCorner, mouth.Vertices[4]);
            // Upper lip at column 80 reaches row 50, lower lip row 70; the outline comes back along the lower lip.
            Assert.Equal(-0.05, mouth.Vertices[1].Y, 0.15);
            Assert.Equal(-2.05, mouth.Vertices[7].Y, 0.15);
            // Vertices 1 and 7 come from the same pixel column, 80, one on each lip.
            Assert.Equal(mouth.Vertices[1].X, mouth.Vertices[7].X);
        }

        [Fact]
        public async Task LipCurve_FailsWithoutLipsOrPhoto()
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => DetectAsync(Photo(withLips: false)));
            // An image with no texture also throws InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => DetectAsync(new Image2DPart()));
        }
    }
}
