/*
 * Keeps the three registration reference points of a tracer model together with the scene markers
 * a user places to match them. Left, Right and Additional are serialized model-space points, while
 * the matching PointSelection objects exist only at runtime, each owning a sphere and an optional
 * text label in the scene's viewer. The registration service reads the markers' positions, moves
 * them with the matrix it applies to the parts, and clears them through this class, which disposes
 * their viewer objects.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalData;
using DentalConfig;
using EnumerableExtensions;
using welnodor;
using DentalProcessorControls.GothicArchTracer.Services;

namespace DentalProcessorControls.GothicArchTracer.Models;


[GenerateXmlSerializerInclude]
public class GothicArchTracerRegistrationModel
{
    /// <summary>
    /// The internal setter lets another config be supplied; that config decides whether the
    /// additional point may be skipped.
    /// </summary>
    internal IGothicArchTracerRegistrationConfigService GothicArchTracerRegistrationConfigServiceInstance { get; set; } =
        GothicArchTracerRegistrationConfigService.DefaultInstance;

    public Vec3 Left { get; set; }
    public Vec3 Right { get; set; }
    public Vec3 Additional { get; set; }

    [XmlIgnore] public PointSelection LeftUserSelected { get; set; }
    [XmlIgnore] public PointSelection RightUserSelected { get; set; }
    [XmlIgnore] public PointSelection AdditionalUserSelected { get; set; }

    /// <summary>
    /// Left and Right are always required; Additional may be missing only when the config says it
    /// is approximated by default.
    /// </summary>
    internal bool AllPointCorrespondencesSet()
    {
        if (LeftUserSelected != null && RightUserSelected != null && AdditionalUserSelected != null)
        {
            return true;
        }
        else if (GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault && 
                 LeftUserSelected != null && 
                 RightUserSelected != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each marker is disposed and then nulled, so a second call is harmless and
    /// AllPointCorrespondencesSet turns false.
    /// </summary>
    internal void ClearCorrespondeces()
    {
        if (LeftUserSelected != null)
        {
            LeftUserSelected.Dispose();
            LeftUserSelected = null;
        }

        if (RightUserSelected != null)
        {
            RightUserSelected.Dispose();
            RightUserSelected = null;
        }

        if (AdditionalUserSelected != null)
        {
            AdditionalUserSelected.Dispose();
            AdditionalUserSelected = null;
        }
    }

    /// <summary>
    /// Multiplies each existing marker's position by m; missing markers are skipped.
    /// </summary>
    internal void UpdateMarkers(Matrix4 m)
    {
        LeftUserSelected?.ApplyTransformation(m);
        RightUserSelected?.ApplyTransformation(m);
        AdditionalUserSelected?.ApplyTransformation(m);
    }
}




/// <summary>
/// Represents a point selection in a viewer. Constructed by a position.
/// </summary>
public class PointSelection : IDisposable
{
    IScene m_scene;
    SphereObject m_sphereObject;
    /// <summary>
    /// The default radius and font size apply unless the constructor receives values.
    /// </summary>
    float m_sphereRadius = 0.025f;

    string m_description;
    TextObject m_textObject;
    float m_descriptionFontSize = 1f;

    Color m_color = Color.Green;

    /// <summary>
    /// Markers are created right away, so a null scene or a NaN or infinite position throws from
    /// the constructor.
    /// </summary>
    public PointSelection(IScene scene, Vec3 pos, string description = "", Color? color = null, float? sphereRadius = null, float? fontSize = null)
    {
        m_scene = scene;
        m_description = description;
        if (color.HasValue)
            m_color = color.Value;

        if (sphereRadius.HasValue)
            m_sphereRadius = sphereRadius.Value;

        if (fontSize.HasValue)
            m_descriptionFontSize = fontSize.Value;

        CreateSphereObject(pos);
    }



    /// <summary>
    /// Changes given description. The viewer will be updated immediately.
    /// </summary>
    public string Description
    {
        get => m_description;

        // Rebuilding the markers at the sphere's current location is what puts the new text into
        // the viewer.
        set
        {
            m_description = value;
            if (m_sphereObject != null)
                CreateSphereObject(m_sphereObject.Location);
            else
                Scene.EnforceDrawNow();
        }
    }

    /// <summary>
    /// Reads the sphere directly, so markers must exist; after ClearMarkers or Dispose the sphere
    /// field is null.
    /// </summary>
    public Vec3 Position => m_sphereObject.Location;

    public SphereObject SphereObject => m_sphereObject;

    public IScene Scene => m_scene;

    public void Dispose()
    {
        // The scene is dropped before clearing, so any later CreateSphereObject on this instance
        // throws.
        m_scene = null;
        ClearMarkers();
    }

    /// <summary>
    /// Replaces all existing markers
    /// </summary>
    public void CreateSphereObject(Vec3 pos)
    {
        // Old markers are removed before the input check, so a call that throws leaves no markers
        // behind.
        this.ClearMarkers();

        if (m_scene is null || pos.isNaN_Or_Infinity)
        {
            throw new System.ArgumentException("Invalid input data in CreateSphereObject()");
        }

        m_sphereObject = new SphereObject(m_scene.Viewer, pos, m_sphereRadius, true);
        m_sphereObject.IsAddedToViewer = true;
        m_sphereObject.ColorDiffuse = m_color;
        m_sphereObject.ColorSpecular = m_color;
        m_sphereObject.SerializationDisabled = true;

        // The label is made only for a non-empty description and sits at the same point as the
        // sphere.
        if (!m_description.IsNullOrEmpty())
        {
            m_textObject = new TextObject(m_scene.Viewer, m_description, m_descriptionFontSize);
            m_textObject.ColorDiffuse = m_color;
            m_textObject.ColorSpecular = m_color;
            m_textObject.IsAddedToViewer = true;
            m_textObject.Location = pos;
            m_textObject.SerializationDisabled = true;
        }

        m_scene.EnforceDrawNow();
    }

    public void ClearMarkers()
    {
        if (m_sphereObject != null)
        {
            m_sphereObject.Dispose();
            m_sphereObject = null;
        }

        if (m_textObject != null)
        {
            m_textObject.Dispose();
            m_textObject = null;
        }
    }

    /// <summary>
    /// Transforms the current locations, so repeated calls accumulate; ApplyPosition instead sets
    /// both markers to one absolute point.
    /// </summary>
    public void ApplyTransformation(Matrix4 mat)
    {
        if (m_sphereObject != null)
        {
            m_sphereObject.Location = mat * m_sphereObject.Location;
        }
        if (m_textObject != null)
        {
            m_textObject.Location = mat * m_textObject.Location;
        }
    }

    public void ApplyPosition(Vec3 pos)
    {
        if (m_sphereObject != null)
        {
            m_sphereObject.Location = pos;
        }
        if (m_textObject != null)
        {
            m_textObject.Location = pos;
        }
    }
}
