// Stand-in for the CAD host's DentalHelperLib.ToothPartVisibilityView, one entry of the group selector's visibility tree.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using TreeView = System.Windows.Controls.TreeView;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using Color = System.Windows.Media.Color;

namespace DentalHelperLib
{
    public class ToothPartVisibilityView : ObservableCollection<ToothPartVisibilityView>
    {
        private readonly ViewerObject viewerObject;

        public ToothPartVisibilityView() { }

        // The part types of the group of teeth where restorations are planned (the ortho plan's restorative tooth models).
        public static ToothPartTypeCollection TeethWhereAreRestorationsPlanned => ToothPartTypeCollection.OrthoPlanRestorativeToothModels;

        public ToothPartVisibilityView(ViewerObject viewerObject)
        {
            this.viewerObject = viewerObject;
            NameBeforeTranslation = viewerObject?.Name;
        }

        public ToothPartVisibilityView(ToothPart part, bool showPartName) : this(part)
        {
            Part = part;
            if (showPartName && part != null) NameBeforeTranslation = part.Name ?? part.PartType.ToString();
        }

        // A group of the jaw's parts of the given types whose tooth has one of the reconstruction types (parts without a
        // tooth always belong); a group of one part holds that part itself, a larger group one child per part.
        public ToothPartVisibilityView(Jaw jaw, ToothPartTypeCollection partTypes, ReconstructionTypeCollection reconstructionTypes, string groupName, Key hotkey, bool isGroup, List<Tooth> toothRestriction)
        {
            NameBeforeTranslation = groupName;
            Hotkey = hotkey;
            IsGroup = isGroup;
            ToothRestriction = toothRestriction;
            var parts = jaw.AllPartsOfTypes(partTypes)
                .Where(p => p.Tooth == null || reconstructionTypes.Contains(p.Tooth.ReconstructionType))
                .Where(p => toothRestriction == null || p.Teeth.Any(toothRestriction.Contains))
                .ToList();
            if (parts.Count == 1)
            {
                Part = parts[0];
                viewerObject = parts[0];
            }
            else
            {
                foreach (var part in parts)
                    Add(new ToothPartVisibilityView(part, true) { Parent = this });
            }
        }

        public Color? BackgroundBrushColor { get; set; }
        public bool BackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroup { get; set; }
        public ToothPart Part { get; }
        public ViewerObject ViewerObject => viewerObject;
        public bool IsGroup { get; }
        public string NameBeforeTranslation { get; set; }
        public string Name => NameBeforeTranslation;
        public Key Hotkey { get; set; }
        public List<Tooth> ToothRestriction { get; set; }
        public ToothPartVisibilityView Parent { get; set; }
        public ObservableCollection<ToothPartVisibilityView> Children => this;
        public int ParentTreeDepth => Parent == null ? 0 : Parent.ParentTreeDepth + 1;

        // True when every object of the entry is visible, false when none is, null when mixed; setting shows or hides them.
        public bool? IsVisible
        {
            get
            {
                var states = AllObjects().Select(o => o.Visible).Distinct().ToList();
                return states.Count == 1 ? states[0] : states.Count == 0 ? false : null;
            }
            set
            {
                foreach (var o in AllObjects()) o.Visible = value == true;
                OnPropertiesChanged(true);
            }
        }

        // The opacity of the entry's first object; setting it sets every object's opacity.
        public double Opacity
        {
            get => AllObjects().FirstOrDefault()?.Opacity ?? 1;
            set
            {
                foreach (var o in AllObjects()) o.Opacity = value;
                OnPropertiesChanged(true);
            }
        }

        private IEnumerable<ViewerObject> AllObjects() =>
            (viewerObject != null ? new[] { viewerObject } : Enumerable.Empty<ViewerObject>()).Concat(this.SelectMany(c => c.AllObjects()));

        // Null when the entry has no object of its own.
        public bool? PartWasDefinedButIsNowDisposed => viewerObject == null ? null : viewerObject.IsDisposedViewerObject;

        public bool HasThisContentInSubtree(ViewerObject vo) => vo != null && this.Any(c => ReferenceEquals(c.ViewerObject, vo) || c.HasThisContentInSubtree(vo));

        public bool IsGroupSelectorShowPartNameOfSingleElementGroupAllowed(string groupName, ToothPartTypeCollection partTypes, ReconstructionTypeCollection reconstructionTypes, ToothPart part) => part != null;

        public void OnPropertiesChanged(bool includeChildren)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
            if (includeChildren)
                foreach (var child in this) child.OnPropertiesChanged(true);
        }

        // Hands this entry and every entry below it to the initializer.
        public void Initialize(Action<ToothPartVisibilityView> initializer)
        {
            initializer?.Invoke(this);
            foreach (var child in this) child.Initialize(initializer);
        }

        public static IEnumerable<ToothPartVisibilityView> AllChildrenRecursivelyInTreeView(TreeView treeView)
        {
            foreach (var root in treeView.Items.OfType<ToothPartVisibilityView>())
            {
                yield return root;
                foreach (var child in AllChildren(root)) yield return child;
            }
        }

        private static IEnumerable<ToothPartVisibilityView> AllChildren(ToothPartVisibilityView view)
        {
            foreach (var child in view)
            {
                yield return child;
                foreach (var deeper in AllChildren(child)) yield return deeper;
            }
        }
    }
}
