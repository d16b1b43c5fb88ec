using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// The merge rule of the presets: the child's value wins, the parent's is taken where the
    /// child has none.
    /// </summary>
    public static class DefaultMerge
    {
        public static T? Merge<T>(T? child, T? parent) where T : struct => child ?? parent;

        public static T Merge<T>(T child, T parent) where T : class => child ?? parent;

        /// <summary>
        /// Merges the presets in order, each earlier one being the child of the later ones; null
        /// for none.
        /// </summary>
        public static T Merge<T>(this IEnumerable<T> values) where T : class, IMergeable<T>
        {
            T merged = null;
            foreach (T value in values.Reverse())
                merged = value.Merge(merged);
            return merged;
        }
    }
}
