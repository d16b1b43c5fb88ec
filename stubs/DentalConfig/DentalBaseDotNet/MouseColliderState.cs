// Stand-in for the CAD host's DentalBaseDotNet.MouseColliderState: whether a viewer object takes mouse hits.
namespace DentalBaseDotNet
{
    public enum MouseColliderState
    {
        Unset,
        Enabled,
        Disabled,
        DISABLED = Disabled,
        Visible_And_MouseColliderEnabled_And_NotPickable,
        Invisible_And_MouseColliderDisabled_And_NotPickable,
        None,
        OnlyMesh,
        Ignored,
        Off,
        On,
        OnTransparent90Percent,
        Transparent,
        Active,
        Yes,
        Nope,
        MousePointer,
        MeshObserver,
        Full,
        Outline,
        Always,
        CollideAlways,
        NoMouseCollider,
        MouseColliderManual,
        DisableCompletely,
        IsCollider,
        NativeTriangleMesh,
        NotAColliderForCollection,
        No_Mouse_Collider,
        Visual,
        Never,
    }
}
