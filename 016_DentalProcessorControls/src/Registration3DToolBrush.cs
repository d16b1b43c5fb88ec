using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalGUIHelper;

namespace DentalProcessorControls
{
    /// <summary>
    /// Brush tool that marks regions on the given meshes with a feature label (the marks live in a texture of the
    /// meshes, named by TextureID).
    /// </summary>
    public class Registration3DToolBrush : UserControl, IDisposable
    {
        public delegate void GetMarkerColorsDelegate(ViewerObject mesh, out Color? colMin, out Color? colMax, out Color? colExtra);

        private static int _nextTextureId = 1;

        public Button buttonMarkAutomatic = new Button(), buttonMarkAll = new Button(), buttonDeleteMarks = new Button(), buttonInvertMarks = new Button();
        public ValueSlider sliderAutomaticMarkingDistance = new ValueSlider(), BrushSlider = new ValueSlider();
        public StackPanel panelMeshSelection = new StackPanel(), panelMeshTypeSelection = new StackPanel();
        public CheckBox checkBoxInverseBrush = new CheckBox();

        public Registration3DToolBrush(Scene scene, List<ToothPart> parts, int featureLabel, GetMarkerColorsDelegate getColors,
                                       ToothPartTypeCollection partTypes, double brushSizeFactor = 1.0, bool showMeshSelection = true)
            : this(scene, parts, featureLabel, mesh => { getColors(mesh, out var min, out var max, out var extra); return new BrushingMeshColors(min, max, extra, null); },
                   partTypes, brushSizeFactor, showMeshSelection)
        {
        }

        public Registration3DToolBrush(Scene scene, List<ToothPart> parts, int featureLabel, GetColorForMeshDelegate getColors,
                                       ToothPartTypeCollection partTypes, double brushSizeFactor = 1.0, bool showMeshSelection = true)
        {
            Scene = scene;
            Parts = parts;
            FeatureLabel = featureLabel;
            GetColors = getColors;
            PartTypes = partTypes;
            BrushSizeFactor = brushSizeFactor;
            TextureID = _nextTextureId++;
            panelMeshSelection.Visibility = showMeshSelection ? Visibility.Visible : Visibility.Collapsed;
            var panel = new StackPanel();
            foreach (UIElement e in new UIElement[] { panelMeshTypeSelection, panelMeshSelection, BrushSlider, checkBoxInverseBrush, buttonMarkAutomatic,
                                                      sliderAutomaticMarkingDistance, buttonMarkAll, buttonDeleteMarks, buttonInvertMarks })
                panel.Children.Add(e);
            Content = panel;
        }

        public Scene Scene { get; private set; }
        public List<ToothPart> Parts { get; }
        public int FeatureLabel { get; }
        public GetColorForMeshDelegate GetColors { get; }
        public ToothPartTypeCollection PartTypes { get; }
        public double BrushSizeFactor { get; }
        public int TextureID { get; }
        public ValueSlider BrushSizeSlider => BrushSlider;
        public double BrushRadiusIgnoringCurvature { get; set; }
        public FreeformBrushType BrushType { get; set; }
        public bool BrushRemoveModeByDefault { get; set; }

        /// <summary>The parts the brush works on.</summary>
        public HashSet<ToothPart> SelectedParts { get; } = new HashSet<ToothPart>();

        /// <summary>The parts whose marks were changed with this brush.</summary>
        public List<object> ModifiedParts { get; set; } = new List<object>();

        /// <summary>
        /// Points the brush at the given scene and meshes (after the meshes were replaced, e.g. moved
        /// into another scene) and selects those of them it works on.
        /// </summary>
        public void RefreshMeshForDrawingAndInitializeBrush(Scene scene, List<object> meshes)
        {
            Scene = scene;
            SelectedParts.Clear();
            SelectedParts.UnionWith(meshes.OfType<ToothPart>());
        }

        /// <summary>Shows the part's marks again after its weights were changed outside the brush.</summary>
        public void RefreshTexture(ToothPart part)
        {
            Scene?.EnforceDrawNow();
        }

        public void SetInitialSelectionForAllParts(bool selected)
        {
            SelectedParts.Clear();
            if (selected)
                SelectedParts.UnionWith(Parts);
        }

        public void Dispose()
        {
            SelectedParts.Clear();
        }
    }
}
