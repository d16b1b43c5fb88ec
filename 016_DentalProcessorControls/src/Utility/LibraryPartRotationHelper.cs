using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// The rotation widgets of a library part (an implant or abutment part) in a viewer: the widgets sit where
    /// the part is and move with it; turning them with the mouse is the viewer's.
    /// </summary>
    public class LibraryPartRotationHelper : ILibraryPartRotationHelper
    {
        private readonly Viewer _viewer;

        public LibraryPartRotationHelper(Viewer viewer)
        {
            _viewer = viewer;
        }

        public ToothPart CurrentInvasivePart { get; private set; }

        public ImplantConfig CurrentInvasivePartConfig { get; private set; }

        /// <summary>Every widget object the helper put into the viewer.</summary>
        public List<ViewerObject> HelperObjects { get; } = new List<ViewerObject>();

        /// <summary>The part types of the parts the widgets turn.</summary>
        public ToothPartTypeCollection InvasiveParts { get; } = new ToothPartTypeCollection();

        /// <summary>The widgets turning the part about its axis.</summary>
        public List<ViewerObject> RotationWidgets { get; } = new List<ViewerObject>();

        /// <summary>The bows turning the part in the 2D cross sections.</summary>
        public List<ViewerObject> Rotators2D { get; } = new List<ViewerObject>();

        /// <summary>The widget turning the part from its top.</summary>
        public List<ViewerObject> TopRotator { get; } = new List<ViewerObject>();

        public bool RotationOngoing { get; private set; }

        /// <summary>While set, moving another object does not hide the widgets.</summary>
        public bool lockhide { get; set; }

        /// <summary>The part the widgets were last added for, with the rotation mode they turn it in.</summary>
        public KeyValuePair<ToothPart, ILibraryPartRotationHelper.RotationMode> currentRotationTooth { get; private set; }

        public void AddRotationWidget(ToothPart toothPart, ImplantConfig config, ILibraryPartRotationHelper.RotationMode rotationMode = ILibraryPartRotationHelper.RotationMode.Axial)
        {
            CurrentInvasivePart = toothPart;
            CurrentInvasivePartConfig = config;
            currentRotationTooth = new KeyValuePair<ToothPart, ILibraryPartRotationHelper.RotationMode>(toothPart, rotationMode);
            if (!InvasiveParts.Contains(toothPart.PartType))
                InvasiveParts.Add(toothPart.PartType);

            switch (rotationMode)
            {
                case ILibraryPartRotationHelper.RotationMode.CrossSection2D:
                case ILibraryPartRotationHelper.RotationMode.CrossSection2D2:
                case ILibraryPartRotationHelper.RotationMode.Axial2D:
                    AddWidget(Rotators2D, toothPart);
                    break;
                case ILibraryPartRotationHelper.RotationMode.Top:
                case ILibraryPartRotationHelper.RotationMode.TopProsthetic:
                    AddWidget(TopRotator, toothPart);
                    break;
                case ILibraryPartRotationHelper.RotationMode.Both:
                    // The axis widgets for the feature placement and the bows for the additional rotation.
                    AddWidget(RotationWidgets, toothPart);
                    AddWidget(Rotators2D, toothPart);
                    break;
                default:
                    AddWidget(RotationWidgets, toothPart);
                    break;
            }
        }

        private void AddWidget(List<ViewerObject> widgets, ToothPart toothPart)
        {
            ViewerObject widget = new ViewerObject(_viewer);
            widget.MatrixToWorld = toothPart.MatrixToWorld;
            widget.IsAddedToViewer = true;
            widgets.Add(widget);
            HelperObjects.Add(widget);
        }

        /// <summary>The widgets move by the transformation, as their part did.</summary>
        public void MoveWidgets(Matrix4 transform)
        {
            foreach (ViewerObject widget in HelperObjects)
                widget.Transform(transform);
        }

        public void RemoveRotationWidgets()
        {
            foreach (ViewerObject widget in HelperObjects)
                widget.IsAddedToViewer = false;
            HelperObjects.Clear();
            RotationWidgets.Clear();
            Rotators2D.Clear();
            TopRotator.Clear();
            CurrentInvasivePart = null;
            CurrentInvasivePartConfig = null;
        }

        public void ResetRotationControls()
        {
            RotationOngoing = false;
        }

        public void Dispose()
        {
            RemoveRotationWidgets();
        }
    }
}
