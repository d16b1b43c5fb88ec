namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Query services for determining whether a tooth or part belongs to a crown or bridge context.
/// </summary>
public interface ICrownAndBridgeInfoService
{
    /// <summary>
    /// Gets whether the bottoms of a bridge or crown for a single tooth are done already.
    /// </summary>
    /// <param name="tooth">The tooth to check.</param>
    /// <returns>True if the bottoms of the bridge or crown are done.</returns>
    bool IsToothInBridgeWithBottomsDoneAlready(Tooth? tooth);

    /// <summary>
    /// Gets whether the bottoms of a bridge or crown for a single part are done already.
    /// </summary>
    /// <param name="toothPart">The tooth part to check.</param>
    /// <returns>True if the bottoms of the bridge or crown are done.</returns>
    bool IsPartInBridgeWithBottomsDoneAlready(ToothPart? toothPart);

    /// <summary>
    /// Gets whether the bottoms of a bridge or crown for a single part are done already
    /// and all teeth are loaded.
    /// </summary>
    /// <param name="toothPart">The tooth part to check.</param>
    /// <returns>True if the bottoms of the bridge or crown are done and all teeth are loaded.</returns>
    bool IsPartInBridgeWithBottomsDoneAlreadyAndAllTeethLoaded(ToothPart? toothPart);

    /// <summary>
    /// Gets whether the bottoms of a bridge or crown for a single tooth are done already
    /// and all teeth are loaded.
    /// </summary>
    /// <param name="tooth">The tooth to check.</param>
    /// <returns>True if the bottoms of the bridge or crown are done and all teeth are loaded.</returns>
    bool IsToothInBridgeWithBottomsDoneAlreadyAndAllTeethLoaded(Tooth? tooth);

    /// <summary> Similar to <see cref="IsPartInBridgeWithBottomsDoneAlreadyAndAllTeethLoaded"/> but checks
    /// that the part was not adapted yet.
    /// </summary>
    /// <param name="toothPart">The tooth part to check.</param>
    /// <returns>True if the bottoms of the bridge or crown are done, all teeth are loaded and the part is not adapted.</returns>
    bool IsPartInBridgeWithBottomsDoneAlreadyAndAllTeethLoadedButNotAdapted(ToothPart? toothPart);
}
