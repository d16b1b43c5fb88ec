using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using welnodor;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice;

/// <summary>
/// The element name and namespace must match existing XML, or deserialization rejects it.
/// </summary>
[XmlRoot(ElementName = "ProstheticPlaneRegistrationDeviceModel", Namespace = "http://welnodor.com/prostheticbitetemplate/prostheticplaneregistration")]
[GenerateXmlSerializerInclude]
public class ProstheticPlaneRegistrationDeviceModel : NotifyPropertyChangedBase, IDisposable
{
    /// <summary>
    /// Gets or sets the configuration name of this ProstheticRegistrationDevice.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the matrix that transforms from (0,0,0) to this model's (world) position.
    /// </summary>
    public Matrix4 MatrixToWorld { get; set; }

    /// <summary>
    /// Gets the rotation axis CE.
    /// </summary>
    public ProstheticPlaneRegistrationDeviceRotationAxis RotationAxisCE { get; set; }

    private double _currentAngleCEInDeg;
    /// <summary>
    /// Gets or sets the current angle of the rotation of this model around the <see cref="RotationAxisCE"/>.
    /// For serialization purposes the angle is stored in degrees.
    /// This value will always be in [0, inf).
    /// </summary>
    public double CurrentAngleCEInDeg
    {
        get => _currentAngleCEInDeg;
        set
        {
            _currentAngleCEInDeg = value;
            // Raises PropertyChanged on every set, even when the value is unchanged, unlike
            // CurrentHeight.
            OnPropertyChanged(nameof(CurrentAngleCEInDeg));
        }
    }

    /// <summary>
    /// Gets the current angle of the rotation of this model around the <see cref="RotationAxisCE"/>.
    /// This value will always be in [0, inf).
    /// </summary>
    [XmlIgnore]
    internal double CurrentAngleCEInRad => Conversions.DegToRad(CurrentAngleCEInDeg);

    /// <summary>
    /// Gets the rotation axis BP.
    /// </summary>
    public ProstheticPlaneRegistrationDeviceRotationAxis RotationAxisBP { get; set; }

    private double _currentAngleBPInDeg;
    /// <summary>
    /// Gets or sets the current angle of the rotation of this model around the <see cref="RotationAxisBP"/>.
    /// For serialization purposes the angle is stored in degrees.
    /// This value will always be in [0, inf).
    /// </summary>
    public double CurrentAngleBPInDeg
    {
        get => _currentAngleBPInDeg;
        set
        {
            _currentAngleBPInDeg = value;
            // Raises PropertyChanged on every set, even when the value is unchanged.
            OnPropertyChanged(nameof(CurrentAngleBPInDeg));
        }
    }

    /// <summary>
    /// Gets the current angle of the rotation of this model around the <see cref="RotationAxisBP"/>.
    /// This value will always be in [0, inf).
    /// </summary>
    [XmlIgnore]
    internal double CurrentAngleBPInRad => Conversions.DegToRad(CurrentAngleBPInDeg);


    /// <summary>
    /// Gets or sets all part of this model that will be displayed in the viewer.
    /// </summary>
    public ObservableCollection<ProstheticPlaneRegistrationDeviceModelPart> ProstheticPlaneRegistrationDeviceModelParts { get; set; }

    /// <summary>
    /// Gets or sets the occlusal plane of the loaded jaw geometry.
    /// </summary>
    public ProstheticPlaneRegistrationDeviceOcclusalPlane OcclusalPlane { get; set; }

    /// <summary>
    /// Releases the viewer resources held by the parts and the occlusal plane of this <see cref="ProstheticPlaneRegistrationDeviceModel"/>.
    /// </summary>
    public void Dispose()
    {
        // A null collection, null entries and parts without a loaded ToothPart are skipped.
        if (ProstheticPlaneRegistrationDeviceModelParts != null)
        {
            foreach (var prostheticPlaneRegistrationDeviceModelPart in ProstheticPlaneRegistrationDeviceModelParts)
            {
                if (prostheticPlaneRegistrationDeviceModelPart?.ToothPartObject != null)
                {
                    prostheticPlaneRegistrationDeviceModelPart?.ToothPartObject?.Dispose();
                    // Clearing the reference makes a second Dispose skip this part.
                    prostheticPlaneRegistrationDeviceModelPart.ToothPartObject = null;
                }
            }
        }

        OcclusalPlane?.ViewerObjectOcclusalPlane?.Dispose();
        OcclusalPlane?.ViewerObjectPivotPoint?.Dispose();
    }

    /// <summary>
    /// Gets the first <see cref="ProstheticPlaneRegistrationDeviceModelPart"/> of type <paramref name="type"/>,
    /// or null if not available.
    /// </summary>
    public ProstheticPlaneRegistrationDeviceModelPart GetProstheticPlaneRegistrationDeviceModelPartOfType(ModelPartType type)
    {
        // Returns null when the collection is null or no part matches. Otherwise it returns the
        // first match in collection order.
        return ProstheticPlaneRegistrationDeviceModelParts?.FirstOrDefault(m => m.ModelPartType == type);
    }

    /// <summary>
    /// Serializes this object to XML.
    /// </summary>
    /// <returns>The output as a string.</returns>
    public string SerializeObjectToXml()
    {
        using var memStream = new System.IO.MemoryStream();

        SerializeObjectToXml(memStream);

        // ToArray runs after the nested call has disposed its writer, so all buffered output is
        // included.
        return Encoding.UTF8.GetString(memStream.ToArray());
    }

    /// <summary>
    /// Serializes this object to XML.
    /// </summary>
    /// <param name="xmlOutputStream">the stream the XML serialized output is written to.</param>
    public void SerializeObjectToXml(System.IO.Stream xmlOutputStream)
    {
        // A null stream writes nothing and raises no error.
        if (xmlOutputStream == null)
            return;

        var xmlSettings = new XmlWriterSettings
        {
            Indent = true
        };

        // Default settings leave CloseOutput false, so the caller keeps ownership of the stream.
        // Disposing the writer flushes it.
        using var xmlWriter = XmlWriter.Create(xmlOutputStream, xmlSettings);

        var serializer = ConfigBase.GetXmlSerializer(typeof(ProstheticPlaneRegistrationDeviceModel));
        serializer.Serialize(xmlWriter, this);
    }

    /// <summary>
    /// Deserializes an object of this class from XML.
    /// </summary>
    /// <param name="xmlInputStream">stream containing the serialized object.</param>
    public static ProstheticPlaneRegistrationDeviceModel DeserializeObjectFromXml(System.IO.Stream xmlInputStream)
    {
        var serializer = ConfigBase.GetXmlSerializer(typeof(ProstheticPlaneRegistrationDeviceModel));

        // XmlSerializer throws InvalidOperationException for malformed XML or an unexpected root
        // element.
        return (ProstheticPlaneRegistrationDeviceModel) serializer.Deserialize(xmlInputStream);
    }
}
