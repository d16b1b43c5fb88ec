/*
 * Wraps Material and MaterialShade models for data binding. Each MaterialViewModel carries its own
 * list of MaterialShadeViewModel objects and one selected Shade, and changes to either raise
 * MvvmLight change notifications through Set. Both classes copy the model's Id into Name when
 * constructed and base equality and hashing on Name alone. As a result, wrappers built separately
 * from models with the same Id count as the same item.
 */
using System.Collections.Generic;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using ZendeNo.InterOp._FENDELOR.Model;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
    [DebuggerDisplay("{Name}")]
    public class MaterialViewModel : ViewModelBase
    {
        private Material _material;

        private List<MaterialShadeViewModel> _shades;

        private MaterialShadeViewModel _shade;

        /// <summary>
        /// Name is copied from mat.Id only here. Shades is assigned through its property, so the
        /// setter's change notification runs.
        /// </summary>
        public MaterialViewModel(Material mat, List<MaterialShadeViewModel> shades)
        {
            _material = mat;
            Name      = mat.Id;
            Shades    = shades;
        }

        internal Material MaterialModel => _material;

        public string Name { get; set; }

        public List<MaterialShadeViewModel> Shades
        {
            get
            {
                return _shades;
            }
            set
            {
                Set(() => Shades, ref _shades, value);
            }
        }

        public MaterialShadeViewModel Shade
        {
            get
            {
                return _shade;
            }
            set
            {
                Set(() => Shade, ref _shade, value);
            }
        }

        /// <summary>
        /// Only Name is compared, so Shades and the selected Shade play no part in equality. Two
        /// wrappers whose Name is null compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MaterialViewModel;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Matches Equals by hashing only Name, with 0 for a null Name, so equal wrappers always
        /// share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name != null)
            {
                return Name.GetHashCode();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Joins Name and the selected shade's ToString with a slash, for example "M1/S2". With no
        /// shade selected the result ends in a slash, such as "M1/".
        /// </summary>
        public override string ToString()
        {
            return Name + "/" + Shade;
        }
    }

    [DebuggerDisplay("{Name}")]
    public class MaterialShadeViewModel : ViewModelBase
    {
        private MaterialShade _shade;

        public MaterialShadeViewModel(MaterialShade shade)
        {
            _shade = shade;
            Name   = shade.Id;
        }

        internal MaterialShade ShadeModel => _shade;

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// As with MaterialViewModel, equality depends only on Name, which is the shade model's Id
        /// unless it was reassigned later.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MaterialShadeViewModel;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            if (Name != null)
            {
                return Name.GetHashCode();
            }
            else
            {
                return 0;
            }
        }
    }
}
