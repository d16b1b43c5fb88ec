/*
 * Checks whether jaw scans face the expected way and, if not, proposes a rotation. The occlusal
 * direction is either given or averaged from the teeth's insertion axes. Scans holding any lower
 * part expect it nearest +Z, and upper-only scans expect it nearest -Z. When the nearest signed
 * axis differs, FindReorientation builds the matrix, and the tuple returns true with it.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.TiltProject.Services;
using System.Collections.Generic;
using System.Linq;
using static DentalBaseDotNet.Matrix4;
namespace DentalProcessors.Models.TiltProject.Services;

internal class TiltProjectOrientationCheckerService : ITiltProjectOrientationCheckerService
{
    public Tuple<bool, Matrix4> VerifyScanOrientation(List<ToothPart> jawScans, List<Tooth> teethForOcclusalAxisEstimation)
    {
        var axisOcclusalEst = Vec3.Zero;
        int count = 0;
        // Lower teeth add their insertion axis and all others, including teeth whose IsLower is
        // unset, add it negated. Example: a lower (0,0,1) and an upper (0,0,-1) sum to (0,0,2),
        // giving (0,0,1) after dividing by 2.
        foreach (Tooth tooth in teethForOcclusalAxisEstimation)
        {
            if (tooth.AxisInsertionDefined)
            {
                Vec3 axisInsertion = tooth.AxisInsertion;
                if (tooth.IsLower.GetValueOrDefault(false))
                {
                    axisOcclusalEst += axisInsertion;
                }
                else
                {
                    axisOcclusalEst += -axisInsertion;
                }
                count++;
            }
        }
        // With no defined insertion axis the result is false with a default matrix, not Identity
        // as on the other paths.
        if (count == 0)
            return new Tuple<bool, Matrix4>(false, default);
        axisOcclusalEst /= count;

        return VerifyScanOrientation(jawScans, axisOcclusalEst);
    }

    public Tuple<bool, Matrix4> VerifyScanOrientation(List<ToothPart> jawScans, Vec3 axisOcclusalEst)
    {
        bool hasLower = false;
        bool hasUpper = false;
        foreach (ToothPart toothPart in jawScans)
        {
            hasLower = hasLower || toothPart.IsLower.GetValueOrDefault(false);
            hasUpper = hasUpper || toothPart.IsUpper.GetValueOrDefault(false);
        }

        // This condition reduces to hasLower: any lower scan means +Z is expected.
        if ((hasLower && hasUpper) || (hasLower && !hasUpper))
        {
            if (!IsDirectionClosestToGivenAxis(Axes.Z, axisOcclusalEst))
            {
                Matrix4 matrix = FindReorientation(axisOcclusalEst, true);
                return Tuple.Create(true, matrix);
            }
        }
        else
        {
            // Scans flagged as neither lower nor upper get no check.
            if (hasUpper && !hasLower)
            {
                if (!IsDirectionClosestToGivenAxis(Axes.MinusZ, axisOcclusalEst))
                {
                    Matrix4 matrix = FindReorientation(axisOcclusalEst, false);
                    return Tuple.Create(true, matrix);
                }
            }
        }
        // Reached when the orientation already fits or no jaw flag was set.
        return Tuple.Create(false, Matrix4.Identity);
    }

    internal enum Axes { X, Y, Z, MinusX, MinusY, MinusZ, NumAxes }

    /// <summary>
    /// Returns true only if the given axis has the smallest inner angle to the direction among the
    /// six signed axes; e.g. (0.2, 0, -0.9) is nearest MinusZ.
    /// </summary>
    internal bool IsDirectionClosestToGivenAxis(Axes axis, Vec3 direction)
    {
        double angleX = direction.CalculateInnerAngle(Vec3.AxisX);
        double angleY = direction.CalculateInnerAngle(Vec3.AxisY);
        double angleZ = direction.CalculateInnerAngle(Vec3.AxisZ);
        
        double angleMinusX = direction.CalculateInnerAngle(-Vec3.AxisX);
        double angleMinusY = direction.CalculateInnerAngle(-Vec3.AxisY);
        double angleMinusZ = direction.CalculateInnerAngle(-Vec3.AxisZ);

        Dictionary<Axes, double> angleDictionary = new Dictionary<Axes, double>
                {
                    {Axes.X, Math.Abs(angleX) },
                    {Axes.Y, Math.Abs(angleY) },
                    {Axes.Z, Math.Abs(angleZ) },
                    {Axes.MinusX, Math.Abs(angleMinusX) },
                    {Axes.MinusY, Math.Abs(angleMinusY) },
                    {Axes.MinusZ, Math.Abs(angleMinusZ) }
                };
        return angleDictionary.MinBy(kvp => kvp.Value).Key is var closestAxis && closestAxis == axis;
    }

    internal Matrix4 FindReorientation(Vec3 occlusal, bool axisSignPositive)
    {
        // This is the signed Z axis the occlusal direction should end up on.
        Vec3 zSign = axisSignPositive ? Vec3.AxisZ : -Vec3.AxisZ;
        // The first signed axis found nearest to the occlusal direction picks the arguments for
        // the RotationWithPreferredAxis helper from Matrix4: that axis, the target Z, and Y as the
        // third axis, or X when the nearest axis is ±Y.
        if (IsDirectionClosestToGivenAxis(Axes.X, occlusal))
        {
            return RotationWithPreferredAxis(Vec3.AxisX, zSign, Vec3.AxisY);
        }
        else if (IsDirectionClosestToGivenAxis(Axes.Y, occlusal))
        {
            return RotationWithPreferredAxis(Vec3.AxisY, zSign, Vec3.AxisX);
        }
        else if (IsDirectionClosestToGivenAxis(Axes.Z, occlusal))
        {
            return RotationWithPreferredAxis(Vec3.AxisZ, zSign, Vec3.AxisY);
        }
        else if (IsDirectionClosestToGivenAxis(Axes.MinusX, occlusal))
        {
            return RotationWithPreferredAxis(-Vec3.AxisX, zSign, Vec3.AxisY);
        }
        else if (IsDirectionClosestToGivenAxis(Axes.MinusY, occlusal))
        {
            return RotationWithPreferredAxis(-Vec3.AxisY, zSign, Vec3.AxisX);
        }
        else if (IsDirectionClosestToGivenAxis(Axes.MinusZ, occlusal))
        {
            return RotationWithPreferredAxis(-Vec3.AxisZ, zSign, Vec3.AxisY);
        }
        // Identity is returned if no axis tests as nearest.
        return Matrix4.Identity;
    }
}
