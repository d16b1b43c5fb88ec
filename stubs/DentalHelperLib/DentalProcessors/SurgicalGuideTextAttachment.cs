// Stand-in for the CAD host's DentalProcessors.SurgicalGuideTextAttachment: a text placed on a surgical guide layer with its
// font, size, thickness and backplate settings. The text mesh and its placement on the surface are the host's mesh kernel, absent here.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessors;

public class SurgicalGuideTextAttachment : TextAttachment, INotifyPropertyChanged
{
    private TextAttachment.SnapMode _backplateSnapMode;

    public event PropertyChangedEventHandler PropertyChanged;

    public string FontName { get; set; }

    public bool IsBold { get; set; }

    public bool IsItalic { get; set; }

    public double Size { get; set; }

    public double Thickness { get; set; }

    public bool IsSubtractive { get; set; }

    public bool BackplateEnabled { get; set; }

    public bool BackplateTextIsSubtractive { get; set; }

    public double BackplateOutwardExtension { get; set; }

    public TextAttachment.SnapMode BackplateSnapMode
    {
        get { return _backplateSnapMode; }
        set
        {
            _backplateSnapMode = value;
            RaisePropertyChanged();
        }
    }

    public bool IsSelectedAttachment { get; set; }

    // The surface point the text is aligned to.
    public ObjectPartInfo Alignment { get; private set; }

    public void SetAlignment(ObjectPartInfo alignment)
    {
        Alignment = alignment;
    }

    // The text mesh is built and rotated by the host's mesh kernel; the stand-in keeps the mesh it has.
    public void AdaptMesh()
    {
    }

    public void InitTextRotation()
    {
    }

    public void UpdateTextRotation(Ray startRay, Ray currentRay)
    {
    }

    public bool UpdateTextPositionForFreeforming()
    {
        return false;
    }

    private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
