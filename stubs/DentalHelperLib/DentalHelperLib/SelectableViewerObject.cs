// Stand-in for the CAD host's DentalHelperLib.SelectableViewerObject: a viewer object offered for selection in a list.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class SelectableViewerObject
{
    public enum HighlightModeForSelectedObject
    {
        ByDifferentColor,
    }

    public SelectableViewerObject(ViewerObject selectedObject)
    {
        SelectedObject = selectedObject;
    }

    public event Action<SelectableViewerObject, bool> RenderEffectSettingsChanged;

    public ViewerObject SelectedObject { get; }

    public ToothPart Part => SelectedObject as ToothPart;

    public string DisplayName => SelectedObject.Name;

    public bool IsToothPart => SelectedObject is ToothPart;

    public HighlightModeForSelectedObject HighlightMode { get; set; }

    public bool IsSelected { get; set; }

    public bool IsSollaDorEnabled { get; set; }

    public RenderEffectSettings.RenderEffectSettings RenderEffectSettingsBackup { get; set; }

    public bool Visible
    {
        get { return SelectedObject.Visible; }
        set { SelectedObject.Visible = value; }
    }

    // The host colours the object; the stand-in draws nothing.
    public void HighlightSelectedObject(bool highlight)
    {
    }
}
