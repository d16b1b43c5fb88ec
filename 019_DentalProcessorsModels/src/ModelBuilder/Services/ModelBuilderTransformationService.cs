/*
 * Applies one transform to all stored model-builder geometry: the post-alignment matrix, drill
 * start and end points, skew directions, and upper and lower gingiva margin points with their
 * directions. Points use the matrix product, while directions go through MultDirMatrix. Null
 * settings are ignored.
 */
using DentalProcessors.Models.Interface.ModelBuilder.Services;
using DentalData;
using DentalBaseDotNet;

namespace DentalProcessors.Models.ModelBuilder.Services;

class ModelBuilderTransformationService: IModelBuilderTransformationService
{
    public void TransformModelData(Matrix4 transform, ModelBuilderSettings mbs)
    {
        if (mbs is null)
        {
            return;
        }

        // The new transform is multiplied on the right of the existing one, starting from identity
        // when none is stored.
        mbs.PostAlignmentTransform = (mbs.PostAlignmentTransform ?? Matrix4.Identity) * transform;

        if (mbs.DrillInfoList is not null)
        {
            foreach (var info in mbs.DrillInfoList)
            {
                info.Start = transform * info.Start;
                info.End = transform * info.End;
            }
        }

        if (mbs.SkewDirectionUpper.HasValue)
        {
            mbs.SkewDirectionUpper = transform.MultDirMatrix(mbs.SkewDirectionUpper!.Value);
        }

        if (mbs.SkewDirectionLower.HasValue)
        {
            mbs.SkewDirectionLower = transform.MultDirMatrix(mbs.SkewDirectionLower!.Value);
        }

        // Lower and upper margins are gathered into one temporary list so that a single loop
        // handles both; the margins themselves are updated in place.
        var gms = new List<ModelBuilderSettings.GingivaMargin>();
        if (mbs.lower_gingiva_margins is not null)
        { 
            gms.AddRange(mbs.lower_gingiva_margins);
        }

        if (mbs.upper_gingiva_margins is not null)
        {
            gms.AddRange(mbs.upper_gingiva_margins);
        }

        foreach (var gm in gms)
        {
            if (gm is null)
            {
                continue;
            }

            for (int i = 0; i < gm.margin.Count; i++)
            {
                var gmp = gm.margin[i];
                gmp.point = transform * gmp.point;
                gmp.direction = transform.MultDirMatrix(gmp.direction);
                // Each element is written back so the change reaches the list even when a margin
                // point is a value type.
                gm.margin[i] = gmp;
            }
        }
    }
}
