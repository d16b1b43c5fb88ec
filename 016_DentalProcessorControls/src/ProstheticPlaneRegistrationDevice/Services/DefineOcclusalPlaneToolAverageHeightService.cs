/*
 * Computes half the difference between an upper and a lower position's distance to an occlusal
 * plane, which is the shift that would leave both positions equally far from the plane. It also
 * draws a red arrow and a millimetre label for each position's offset to the plane. One shared
 * instance is reached through DefaultInstance. Every helper object it adds carries the same short
 * name, and the show, hide and remove methods use that name to find them again. One position can
 * also be stored on a tooth part's mesh data under a fixed key and read back.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using System;
using System.Drawing;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services
{
    /// <summary>
    /// Provides calculations to determine and correct the average occlusal plane height
    /// based on the distances of an upper and a lower position to the plane.
    /// </summary>
    public class DefineOcclusalPlaneToolAverageHeightService : IDefineOcclusalPlaneToolAverageHeightService
    {
        private static readonly DefineOcclusalPlaneToolAverageHeightService m_DefaultInstance = new DefineOcclusalPlaneToolAverageHeightService();

        /// <summary>
        /// Shared tag for every arrow and text added here; scene objects are matched against it for
        /// showing, hiding and removal.
        /// </summary>
        private readonly string m_HelperString = $"{nameof(DefineOcclusalPlaneToolAverageHeightService)}/helper";

        /// <summary>
        /// Key under which the position is kept in the tooth part's mesh data.
        /// </summary>
        private string m_Name_Pos = $"{nameof(DefineOcclusalPlaneToolAverageHeightService)}/Position";


        private DefineOcclusalPlaneToolAverageHeightService() { }

        public static DefineOcclusalPlaneToolAverageHeightService DefaultInstance => m_DefaultInstance;

        /// <exception cref="ArgumentException"></exception>
        private double GetDistance(Vec3 pos, CPlane plane, bool isUpper)
        {
            // The upper position is cast along the reversed normal and the lower one along the
            // normal. A NaN result is taken to mean no hit in that direction, so the opposite
            // direction is tried before an exception is thrown.
            Vec3 normal = plane.Normal;
            Vec3 direction = isUpper ? -normal : normal;

            double result = plane.GetDistanceInRayDirection(pos, direction);
            if (double.IsNaN(result))
            {
                result = plane.GetDistanceInRayDirection(pos, -direction);

                if (double.IsNaN(result))
                {
                    throw new ArgumentException("distance is NaN.");
                }
            }

            return result;
        }


        /// <exception cref="ArgumentException"/>
        public double ComputeAverageHeightDelta(CPlane plane, Vec3 positionUpper, Vec3 positionLower)
        {
            // Invalid input is rejected before any ray is cast, and a zero normal gives no usable
            // direction.
            if (plane.Point.isNaN_Or_Infinity
                || plane.Normal.isNaN_Or_Infinity
                || plane.Normal.isZeroVector
                || positionUpper.isNaN_Or_Infinity
                || positionLower.isNaN_Or_Infinity)
            {
                throw new ArgumentException("at least one given argument ist not valid.");
            }

            double distanceLower = GetDistance(positionLower, plane, false);
            double distanceUpper = GetDistance(positionUpper, plane, true);
            // Example: upper distance 3 and lower distance 1 give (3 - 1) / 2 = 1; equal distances
            // give 0.
            double halfOfSum = (distanceUpper - distanceLower) / 2;

            return halfOfSum;

     
        }

        /// <summary>
        /// Clears all Arrow and Text Objects in given scene. 
        /// </summary>
        /// <param name="scene"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RemoveVisualHelpersInScene(Scene scene)
        {
            ArgumentNullException.ThrowIfNull(scene, nameof(scene));

            // FindAll collects the matches into a separate list before removal, so the scene
            // collection isn't changed while it is being searched. A null collection leaves the
            // scene as it is.
            scene.ViewerObjects?.FindAll((ViewerObject vo) => vo.NameShort != null && vo.NameShort == this.m_HelperString).ForEach(delegate (ViewerObject o)
            {
                scene.RemoveObject(o);
            });
        }

        /// <summary>Makes all Arrow and Text Objects in given scene invisible. </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void HideVisualHelpersInScene(Scene scene)
        {
            ArgumentNullException.ThrowIfNull(scene, nameof(scene));

            scene.ViewerObjects?.FindAll((ViewerObject vo) => vo.NameShort == this.m_HelperString).ForEach(delegate (ViewerObject vo)
            {
                vo.Visible = false;
            });
        }

        /// <summary>Makes all Arrow and Text Objects in given scene visible if there are any. </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void ShowVisualHelpersInScene(Scene scene)
        {
            ArgumentNullException.ThrowIfNull(scene, nameof(scene));

            // Makes only objects tagged with the helper name visible; with no matches nothing
            // changes.
            scene.ViewerObjects?.FindAll((ViewerObject vo) => vo != null && vo.NameShort == this.m_HelperString)
                .ForEach(delegate (ViewerObject vo)
                {
                    vo.Visible = true;
                });
        }

        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public void SavePositionToMetaData(ToothPart tp, Vec3 pos)
        {
            ArgumentNullException.ThrowIfNull(tp, nameof(tp));

            // The position is checked before writing, so an invalid vector is never stored.
            if (pos.isNaN_Or_Infinity)
            {
                throw new ArgumentException("position is not valid");
            }

            tp.SetMeshData_Point(this.m_Name_Pos, pos);
        }

        public Vec3 LoadPositionFromMetaData(ToothPart tp)
        {
            ArgumentNullException.ThrowIfNull(tp, nameof(tp));

            // A missing entry and an invalid stored vector both come back as Vec3.NaN, so callers
            // only need to check isNaN_Or_Infinity.
            Vec3 value = tp.GetMeshData_Point(this.m_Name_Pos) ?? Vec3.NaN;
            if (value.isNaN_Or_Infinity)
            {
                return Vec3.NaN;
            }

            return value;
        }

        /// <summary>Deletes stored position from tooth part's meta data property bag.</summary>
        public void RemovePositionFromMetadata(ToothPart tp)
        {
            // Writes null under the same key that SavePositionToMetaData uses; a null tooth part
            // is ignored.
            tp?.SetMeshData_Int(this.m_Name_Pos, null);
        }

        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddOrUpdateVisualHelpersInScene(Scene scene, CPlane plane, Vec3 point1, Vec3 point2)
        {
            ArgumentNullException.ThrowIfNull(scene, nameof(scene));

            if (!plane.IsValid
                || point1.isNaN_Or_Infinity
                || point2.isNaN_Or_Infinity)
            {
                throw new ArgumentException("arguments not valid");
            }
            plane.Normal.Normalize();

            // Old helpers are removed first, so repeated calls replace the arrows and labels
            // instead of adding more of them.
            RemoveVisualHelpersInScene(scene);

            // Point 1: arrow shows the corrected point (distance offset) in the direction to the occlusal plane (to what is gone or added by this Tool)
            double distance1 = GetDistance(point1, plane, true);
            // Example with a hit along the reversed normal: normal (0,0,1), point1 (0,0,5) and a
            // plane through the origin give distance 5 and a corrected point (0,0,0) on the plane.
            Vec3 corrected1 = point1 - plane.Normal * distance1;
            LineSegment line1 = new LineSegment(point1, corrected1);
            MakeArrowObjectAndAddToScene(scene, line1);

            // Point 2: arrow shows the corrected point (distance offset) in the direction to the occlusal plane (that is gone or added by this Tool)
            double distance2 = GetDistance(point2, plane, false);
            // The lower point is moved along the normal, which mirrors the upper case because its
            // distance was measured in that direction.
            Vec3 corrected2 = point2 + plane.Normal * distance2;
            LineSegment line2 = new LineSegment(point2, corrected2);
            MakeArrowObjectAndAddToScene(scene, line2);


            // MakeTextObject
            Vec3 positionMidTextObject1 = (line1.Start + line1.End) / 2;
            Vec3 positionMidTextObject2 = (line2.Start + line2.End) / 2;

            CreateDistanceTextObjectAndAddToScene(scene, distance1, positionMidTextObject1);
            CreateDistanceTextObjectAndAddToScene(scene, distance2, positionMidTextObject2);
        }

        #region not public

        private void MakeArrowObjectAndAddToScene(Scene scene, LineSegment line)
        {

            ArrowObject arrow = new ArrowObject(scene, line);
            arrow.UseFixedRadiuses = true;
            arrow.ColorDiffuse = Color.Red;
            arrow.DrawStyle3D = DentalBaseDotNet.DrawStyle3D.Default;

            arrow.FixedHeadRadius = 1.0;
            arrow.FixedBodyRadius = 0.5;

            // Helpers are not serialized, so they stay out of saved scene data, and the shared tag
            // lets them be found again.
            arrow.SerializationDisabled = true;
            arrow.NameShort = this.m_HelperString;
            scene.AddObject(arrow);
        }

        private void CreateDistanceTextObjectAndAddToScene(Scene scene, double distance, Vec3 textPosition)
        {
            ArgumentNullException.ThrowIfNull(scene, nameof(scene));

            string distanceText = $"{distance.ToString("F2")} mm";

            // The size shrinks as the zoom factor grows and is capped at 5. With no viewport the
            // factor is 1, so min(1, 0.01) * 5 = 0.05; a factor of 0.005 gives min(1, 2) * 5 = 5.
            TextObject text = new TextObject(scene, distanceText, Math.Min(1, 0.01 / GetZoomFactorIfViewportIsSet(scene, textPosition)) * 5);
            text.NameShort = this.m_HelperString;
            text.Location = textPosition;
            text.SerializationDisabled = true;
            text.Opacity = 1;
            // Diffuse, specular and ambient all use the same configured colour, and the label is
            // drawn in the overlay and ignored by mouse picking.
            text.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("DefineOcclusalPlaneToolAverageHeightDistanceTextColor"));
            text.ColorAmbient = Config.ColorParams.GetColor("DefineOcclusalPlaneToolAverageHeightDistanceTextColor");
            text.ColorShininess = 1.0;
            text.IsAddedToViewer = true;
            text.IsMouseCollider = MouseColliderState.Ignored;
            text.DrawInOverlay = true;
            text.CastShadow = Config.ApplicationSettings.OutlineMeasurementLabels;
            scene.AddObject(text);
        }

        private static double GetZoomFactorIfViewportIsSet(Scene scene, Vec3 position)
        {
            Rectangle rectangle = scene.GetViewport();

            // An empty or unset viewport gives no usable zoom, so the neutral factor 1 is used
            // instead.
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return 1d;
            }

            return scene.GetZoomFactor(position);
        }
        #endregion //not public
    }
}
