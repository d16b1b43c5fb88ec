using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig.ComponentModel;
using welnodor;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice;

[GenerateXmlSerializerInclude]
public class ProstheticPlaneRegistrationDeviceOcclusalPlane : NotifyPropertyChangedBase
{
    /// <summary>
    /// Gets or sets the normal of the occlusal plane in world space.
    /// </summary>
    public Vec3 Normal { get; set; } = Vec3.NaN;

    /// <summary>
    /// Gets or sets the position of the occlusal plane in world space.
    /// </summary>
    public Vec3 Position { get; set; } = Vec3.NaN;

    public Vec3 PivotPoint { get; set; } = Vec3.NaN;

    public double BiteForkZValue { get; set; }

    private double _currentHeight;

    /// <summary>
    /// Gets or sets the height the occlusal plane was lifted, used for intermediate steps. This value will always be in [0, inf).
    /// </summary>
    public double CurrentHeight
    {
        get => _currentHeight;
        set
        {
            // Raises PropertyChanged only when the value actually changes.
            if (_currentHeight != value)
            {
                _currentHeight = value;
                OnPropertyChanged(nameof(CurrentHeight));
            }

        }
    }


    /// <summary>
    /// Gets or sets a <see cref="ViewerObject"/> representing the occlusal plane as a mesh that can be highlighted in the GUI.
    /// </summary>
    [XmlIgnore]
    public ViewerObject ViewerObjectOcclusalPlane { get; internal set; }

    /// <summary>
    /// Gets or sets a <see cref="ViewerObject"/> representing the pivot point as a mesh that can be highlighted in the GUI.
    /// </summary>
    [XmlIgnore]
    public ViewerObject ViewerObjectPivotPoint { get; internal set; }

    /// <summary>
    /// Gets the vector from occlusal plane position to the height of occlusal plane position in occlusal normal direction.
    /// </summary>
    [XmlIgnore]
    internal Vec3 CurrentHeightAsVec3 => new(0, 0, CurrentHeight);
}
