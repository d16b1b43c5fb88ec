/*
 * Shows library part information for abutment marker matching and keeps the separators between its
 * four info panels in step with which panels are visible. When the data context changes, the view
 * stops listening to the old ILibraryInfoViewModel and listens to the new one's five part-info
 * flags; any change to those flags recomputes the separators. The supplier icon and hyperlinks
 * open their absolute URI through the injected process factory. The prosthetic preview colour and
 * opacity come from one colour definition that is looked up on first use and then cached.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.Ioc;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using DentalData;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using EnumerableExtensions;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class LibraryInfoView : UserControl
    {
        /// <summary>
        /// Key under which the colour service holds the prosthetic preview colour;
        /// ProstheticPreviewPartColorDefinition fills _prostheticPreviewPartColorDefinition from
        /// it.
        /// </summary>
        internal const string ProstheticPreviewPartColorDefinitionKey = "LibraryInfoView.ProstheticPart";
        private ColorDefinition? _prostheticPreviewPartColorDefinition;

        /// <summary>
        /// Both services are resolved from the dependency locator when the view is constructed; the
        /// internal setters let them be replaced afterwards.
        /// </summary>
        internal IColorProviderCAD ColorService { get; set; } = DependencyLocator.GetDependency<IColorProviderCAD>();
        internal IProcessFactory ProcessFactory { get; set; } = DependencyLocator.GetDependency<IProcessFactory>();

        /// <summary>
        /// (0, -1, 0.5) has length about 1.118, so the normalized direction is about (0, -0.894,
        /// 0.447).
        /// </summary>
        public Vec3 SlightlyFromBelow { get; } = new Vec3(0, -1, 0.5).GetNormalized();

        public LibraryInfoView()
        {
            InitializeComponent();
            DataContextChanged += LibraryInfoView_DataContextChanged;
        }

        /// <summary> See <see cref=" LibraryInfoView"/> </summary>
        private void LibraryInfoView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unregister from the old view model first so it no longer calls back into this view.
            if (e.OldValue is ILibraryInfoViewModel oldData)
            {
                oldData.UnRegisterPropertyChanged(this);
            }
            if (e.NewValue is not ILibraryInfoViewModel newData)
            {
                return;
            }
            // Only these five flags trigger a separator update; other property changes are
            // ignored.
            newData.RegisterOnPropertyChanged(this,
                (o, a) => UpdateSeparatorVisibilities(),
                nameof(newData.HasComponentPartInfo),
                nameof(newData.HasLabAnalogPartInfo),
                nameof(newData.HasNoPartInfos),
                nameof(newData.HasScanbodyPartInfo),
                nameof(newData.HasScrewPartInfo));
        }

        public Color ProstheticPreviewPartColor => ProstheticPreviewPartColorDefinition!.TypeColor;

        public double ProstheticPreviewPartOpacity => ProstheticPreviewPartColorDefinition!.Opacity;

        /// <summary>
        /// The ??= makes the colour service call happen on first access only; later reads of colour
        /// or opacity reuse the cached definition.
        /// </summary>
        private ColorDefinition ProstheticPreviewPartColorDefinition =>
            _prostheticPreviewPartColorDefinition ??= ColorService.GetColorDefinition(ProstheticPreviewPartColorDefinitionKey);

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenHyperlink(e.Uri);
        }

        private void OnSupplierIconMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenHyperlink(DataContext?.As<ILibraryInfoViewModel>()?.SupplierLink);
        }

        private void OpenHyperlink(System.Uri? url)
        {
            string? absoluteUri = url?.AbsoluteUri;
            // A null URI, from either caller, does nothing.
            if (absoluteUri is null)
            {
                return;
            }
            ProcessFactory.Start(absoluteUri);
        }

        private void UpdateSeparatorVisibilities()
        {
            // Panel order must match the separator order, because a panel's index is used directly
            // as a separator index.
            UIElement[] panels = new[] { componentPanel, scanbodyPanel, labAnalogPanel, screwPanel };
            UIElement[] separators = new[] { firstSeparator, secondSeparator, thirdSeparator };
            int[] visiblePanelIndices = panels
                .Select((panel, index) => new { panel, index })
                .Where(pair => pair.panel.Visibility == Visibility.Visible)
                .Select(pair => pair.index)
                .ToArray();
            // Collapse every separator first, so one that was shown before does not stay visible
            // when its panel hides.
            separators.ForEach(separator => separator.Visibility = Visibility.Collapsed);
            // With zero or one visible panel, nothing needs separating.
            if (visiblePanelIndices.Length < 2)
            {
                return;
            }
            // Separator with the same index as the panel directly above it must be visible
            for (int i = 0; i < visiblePanelIndices.Length - 1; i++)
            {
                // Example: if panels 0, 2 and 3 are visible, separators 0 and 2 are shown. The
                // last visible panel is skipped, so index 3 (the screw panel) is never used as a
                // separator index.
                separators[visiblePanelIndices[i]].Visibility = Visibility.Visible;
            }
        }
    }
}
