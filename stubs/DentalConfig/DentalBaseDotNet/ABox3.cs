// Stand-in for the CAD host's DentalBaseDotNet.ABox3, an axis aligned box.
namespace DentalBaseDotNet;

public struct ABox3
{
    public ABox3() { }
    public ABox3(Vec3 min, Vec3 max) { Min = min; Max = max; }

    public Vec3 Min { get; set; }
    public Vec3 Max { get; set; }

    public static ABox3 EmptyBox => new(new Vec3(double.MaxValue, double.MaxValue, double.MaxValue), new Vec3(double.MinValue, double.MinValue, double.MinValue));
    public bool IsEmpty => Min.x > Max.x || Min.y > Max.y || Min.z > Max.z;
    public Vec3 Center => (Min + Max) * 0.5;
    public Vec3 Extends => Max - Min;

    /// <summary>The axis aligned box around the oriented box.</summary>
    public static implicit operator ABox3(OBox3 box)
    {
        ABox3 a = EmptyBox;
        a.ExtendBy(box);
        return a;
    }

    public void MakeEmpty()
    {
        Min = EmptyBox.Min;
        Max = EmptyBox.Max;
    }

    /// <summary>The plane through the center with the given normal.</summary>
    public CPlane GetPlane(Vec3 normal) => new(normal, Center);

    /// <summary>The box grown by the offset along each axis on both sides.</summary>
    public ABox3 GetExtendedAxisLengthOffset(double offset) => new(Min - new Vec3(offset, offset, offset), Max + new Vec3(offset, offset, offset));

    /// <summary>The box scaled about its center.</summary>
    public ABox3 GetScaled(double factor) => new(Center + (Min - Center) * factor, Center + (Max - Center) * factor);

    /// <summary>Grows the box to hold the corners of the oriented box.</summary>
    public void ExtendBy(OBox3 box)
    {
        foreach (int i in new[] { -1, 1 })
            foreach (int j in new[] { -1, 1 })
                foreach (int k in new[] { -1, 1 })
                {
                    var p = box.Center + box.GetAxis(0) * i + box.GetAxis(1) * j + box.GetAxis(2) * k;
                    Min = new Vec3(Math.Min(Min.x, p.x), Math.Min(Min.y, p.y), Math.Min(Min.z, p.z));
                    Max = new Vec3(Math.Max(Max.x, p.x), Math.Max(Max.y, p.y), Math.Max(Max.z, p.z));
                }
    }
}
