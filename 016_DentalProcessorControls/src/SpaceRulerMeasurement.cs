using System;
using System.Linq;

using DentalBaseDotNet;

namespace DentalProcessorControls
{
    /// <summary>
    /// The measurement modes of the space ruler (one mode button each).
    /// </summary>
    public enum SpaceRulerOption
    {
        Distance,
        DistanceToCustomPlane,
        Angle,
        Thickness,
        NearestPoint,
        OrthogonalPoint,
        ObjectSize,
        SurfaceAngle,
        OcclusalMeasurement,
        DensityMeasurement,
    }

    /// <summary>
    /// The point the next click of the space ruler sets (one point set button each); Lock sets none.
    /// </summary>
    public enum SetPointOption
    {
        Start,
        End,
        AngleCenter,
        Target,
        Lock,
    }

    /// <summary>
    /// The points of a space ruler measurement and the values measured from them. A point that is not set is NaN, and so is
    /// every value that needs it.
    /// </summary>
    public class SpaceRulerMeasurement
    {
        public ObjectPartInfo StartInfo { get; set; }
        public ObjectPartInfo EndInfo { get; set; }
        public ObjectPartInfo AngleCenterInfo { get; set; }

        /// <summary>
        /// The second corner of the occlusal measurement (the first is AngleCenter).
        /// </summary>
        public Vec3 AngleCenter2 { get; set; } = Vec3.NaN;

        public Vec3 AngleCenter3 { get; set; } = Vec3.NaN;

        public Vec3 Start => PointOf(StartInfo);
        public Vec3 End => PointOf(EndInfo);
        public Vec3 AngleCenter => PointOf(AngleCenterInfo);

        public static Vec3 PointOf(ObjectPartInfo info) => info == null ? Vec3.NaN : info.LocationGlobal;

        /// <summary>
        /// A point given by its coordinates, on no object.
        /// </summary>
        public static ObjectPartInfo PointAt(Vec3 location) => new ObjectPartInfo { LocationGlobal = location };

        public static bool IsSet(params Vec3[] points) => points.All(p => !p.isNaN_Or_Infinity);

        public double Distance => IsSet(Start, End) ? Start.distanceTo(End) : double.NaN;

        /// <summary>
        /// The angle at the center between the directions to start and end, in degrees.
        /// </summary>
        public double Angle => AngleAt(AngleCenter, Start, End);

        public static double AngleAt(Vec3 center, Vec3 a, Vec3 b)
        {
            if (!IsSet(center, a, b)) return double.NaN;
            Vec3 u = a - center;
            Vec3 v = b - center;
            if (u.isZeroVector || v.isZeroVector) return double.NaN;
            return u.CalculateInnerAngle(v) * 180d / Math.PI;
        }

        /// <summary>
        /// The custom plane passes through the center, normal to the line from start to center; this is the distance of the
        /// end from it.
        /// </summary>
        public double DistanceToCustomPlane
        {
            get
            {
                if (!IsSet(Start, End, AngleCenter) || (AngleCenter - Start).isZeroVector) return double.NaN;
                return Math.Abs((End - AngleCenter).Dot((AngleCenter - Start).GetNormalized()));
            }
        }

        /// <summary>
        /// The angle between the line from the center to the end and the custom plane, in degrees.
        /// </summary>
        public double AngleToCustomPlane
        {
            get
            {
                if (!IsSet(Start, AngleCenter) || (AngleCenter - Start).isZeroVector) return double.NaN;
                double toNormal = AngleAt(AngleCenter, AngleCenter + (AngleCenter - Start), End);
                return Math.Abs(90d - toNormal);
            }
        }

        /// <summary>
        /// The distance from start to end along the direction from start to the center.
        /// </summary>
        public double DistanceAlongDirection
        {
            get
            {
                if (!IsSet(Start, End, AngleCenter) || (AngleCenter - Start).isZeroVector) return double.NaN;
                return Math.Abs((End - Start).Dot((AngleCenter - Start).GetNormalized()));
            }
        }

        /// <summary>
        /// Splits the line from start to end into a leg along the axis and a leg across it: the center becomes the corner
        /// reached from the start along the axis, AngleCenter2 the corner reached across it. Without start, end or axis the
        /// corners are cleared.
        /// </summary>
        public void SetOcclusalCorners(Vec3 axis)
        {
            if (!IsSet(Start, End, axis) || axis.isZeroVector)
            {
                AngleCenterInfo = null;
                AngleCenter2 = Vec3.NaN;
                return;
            }

            Vec3 a = axis.GetNormalized();
            double h = (End - Start).Dot(a);
            AngleCenterInfo = PointAt(Start + a * h);
            AngleCenter2 = End - a * h;
        }

        /// <summary>
        /// The length of the leg along the axis.
        /// </summary>
        public double OcclusalHeight(Vec3 axis)
        {
            if (!IsSet(Start, End, axis) || axis.isZeroVector) return double.NaN;
            return Math.Abs((End - Start).Dot(axis.GetNormalized()));
        }

        /// <summary>
        /// The length of the leg across the axis.
        /// </summary>
        public double OcclusalHorizontalDistance(Vec3 axis)
        {
            if (!IsSet(Start, End, axis) || axis.isZeroVector) return double.NaN;
            return LengthInViewPlane(End - Start, axis);
        }

        /// <summary>
        /// The angle between the vector and the XY plane, in degrees.
        /// </summary>
        public static double AngleToXYPlane(Vec3 d)
        {
            if (!IsSet(d) || d.isZeroVector) return double.NaN;
            return Math.Asin(Math.Abs(d.z) / d.Length) * 180d / Math.PI;
        }

        /// <summary>
        /// The part of the vector along the view direction (the depth).
        /// </summary>
        public static double DepthInView(Vec3 d, Vec3 viewDirection)
        {
            if (!IsSet(d, viewDirection) || viewDirection.isZeroVector) return double.NaN;
            return Math.Abs(d.Dot(viewDirection.GetNormalized()));
        }

        /// <summary>
        /// The length of the vector across the view direction (as seen on the screen).
        /// </summary>
        public static double LengthInViewPlane(Vec3 d, Vec3 viewDirection)
        {
            if (!IsSet(d, viewDirection) || viewDirection.isZeroVector) return double.NaN;
            return d.GetOrthogonalized(viewDirection).Length;
        }

        public void SwitchStartAndEnd()
        {
            ObjectPartInfo s = StartInfo;
            StartInfo = EndInfo;
            EndInfo = s;
        }

        public void Clear()
        {
            StartInfo = null;
            EndInfo = null;
            AngleCenterInfo = null;
            AngleCenter2 = Vec3.NaN;
            AngleCenter3 = Vec3.NaN;
        }

        /// <summary>
        /// Whether the mode measures with a center point besides start and end.
        /// </summary>
        public static bool NeedsCenter(SpaceRulerOption option, bool distanceRelativeToDirection)
            => option == SpaceRulerOption.Angle || option == SpaceRulerOption.DistanceToCustomPlane || option == SpaceRulerOption.SurfaceAngle || distanceRelativeToDirection;

        /// <summary>
        /// The point the click after setting justSet sets: modes on one point keep setting it; start is followed by end;
        /// end (or a target) by the center while a needed center is missing, else by a new start; the center by the end
        /// while it is missing, else by a new start. Lock stays.
        /// </summary>
        public static SetPointOption NextSetPointOption(SetPointOption justSet, SpaceRulerOption option, bool needsCenter, bool centerSet, bool endSet)
        {
            if (justSet == SetPointOption.Lock) return SetPointOption.Lock;
            if (option == SpaceRulerOption.SurfaceAngle) return SetPointOption.AngleCenter;
            if (option == SpaceRulerOption.ObjectSize || option == SpaceRulerOption.DensityMeasurement) return SetPointOption.Start;

            switch (justSet)
            {
                case SetPointOption.Start:
                    return SetPointOption.End;
                case SetPointOption.End:
                case SetPointOption.Target:
                    return needsCenter && !centerSet ? SetPointOption.AngleCenter : SetPointOption.Start;
                default:
                    return endSet ? SetPointOption.Start : SetPointOption.End;
            }
        }
    }
}
