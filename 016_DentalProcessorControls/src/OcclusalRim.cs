/*
 * Pairs a rim editor with the tooth part it edits, and exposes that part's jaw type and
 * upper-or-lower flag as read-only shortcuts.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    class OcclusalRim
    {
        public OcclusalRim(OcclusalRimEditInterface editor, ToothPart tp)
        {
            Editor = editor;
            Tp = tp;
        }
        public OcclusalRimEditInterface Editor { get; }
        public ToothPart Tp { get; }
        public JawType JawType { get { return Tp.JawType; } }
        /// <summary>
        /// Reading this requires Tp.IsUpper to hold a value; if it is null, Value throws.
        /// </summary>
        public bool IsUpper { get { return Tp.IsUpper.Value; } }
    }
}
