/*
 * Holds the dependency properties for a touch-screen button's checked state and visibility, a
 * precomputed set of tooth part types, two bool predicates over tooth parts, and small private
 * helper types used by the rest of the partial class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DentalHelperLib;
using DentalConfig;
using AForge;
using DentalGUIHelper;
using DentalConfigControl;
using DentalBaseDotNet;
using DentalData;
namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für GroupSelector.xaml
    /// </summary>
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler, INotifyPropertyChanged
    {



        /// <summary>
        /// Defaults to true; each change is passed to
        /// TouchScreenButtonVisibilityButtonIsChecked_Changed.
        /// </summary>
        public static readonly DependencyProperty TouchScreenButtonVisibilityButtonIsCheckedProperty =
           DependencyProperty.Register("TouchScreenButtonVisibilityButtonIsChecked", typeof(bool), typeof(GroupSelector),
               new PropertyMetadata(true, TouchScreenButtonVisibilityButtonIsChecked_Changed));

        /// <summary>
        /// Defaults to false and has no change callback, but every value goes through the coerce
        /// callback, so the effective value can differ from the one assigned.
        /// </summary>
        public static readonly DependencyProperty TouchScreenButtonVisibilityButtonIsVisibleProperty =
           DependencyProperty.Register("TouchScreenButtonVisibilityButtonIsVisible", typeof(bool), typeof(GroupSelector),
               new PropertyMetadata(false, null, TouchScreenButtonVisibilityButtonIsVisible_CoerceValue));

        /// <summary>
        /// Anatomic part types with all segmented types, ortho-planned tooth included, removed;
        /// built once when the type initializes.
        /// </summary>
        public static readonly ToothPartTypeCollection SegmentedTeethWhereRestorativesExist_RestorativeParts = ToothPartTypeCollection.AnatomicParts.Minus(ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth);

        private bool GroupPartFilterOpposit(ToothPart tp)
        {
            // Turns the nullable result into a plain predicate: a null answer counts as false.
            return IncludeGroupPartFilterFunctionOpposit(null, tp).GetValueOrDefault(false);
        }

        private bool TreatmentPlanOptionIncludesThisPartOpposit(ToothPart tp)
        {
            return IncludeGroupPartFilterFunctionForTreatmentPlanOptionIncludesThisPartOpposit(null, tp).GetValueOrDefault(false);
        }

        /// <summary>
        /// Pairs a list of viewer objects with one double; it keeps the list passed in rather than
        /// copying it.
        /// </summary>
        private class TextureLightInfluenceData
        {
            public double value;
            public List<ViewerObject> vobjs;
            public TextureLightInfluenceData(List<ViewerObject> vobjs_, double value_)
            {
                vobjs = vobjs_;
                value = value_;
            }
        }

        /// <summary>
        /// Treats views as duplicates when their ViewerObject values compare equal with ==, so
        /// Distinct keeps one view per viewer object.
        /// </summary>
        private class DistinctViewerObjectComparer : IEqualityComparer<ToothPartVisibilityView>
        {
            public bool Equals(ToothPartVisibilityView x, ToothPartVisibilityView y)
            {
                return x.ViewerObject == y.ViewerObject;
            }

            public int GetHashCode(ToothPartVisibilityView obj)
            {
                // Hashes the ViewerObject only, so views treated as equal get the same hash.
                return obj.ViewerObject.GetHashCode();
            }
        }

        private class RenameToothPartBindingProxy
        {
            public string Name { get; set; }
        }
    }
}
