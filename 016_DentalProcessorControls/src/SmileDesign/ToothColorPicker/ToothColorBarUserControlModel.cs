/*
 * Holds the state behind a tooth color bar: the list of bars, the selected bar, two horizontal
 * gradients built from its base and highlight colors, and two slider values that can be locked
 * together. Choosing a bar loads it on demand if needed, rebuilds both gradients and copies its
 * lock flag. Every setter goes through SetValue, so PropertyChanged fires only when a stored value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ToothColorPicker
{
    public class ToothColorBarUserControlModel : INotifyPropertyChanged
    {
        private LinearGradient _gradientHighlight;
        private LinearGradient _gradientBase;
        private ObservableCollection<CustomColorBar> _colorBarListItems;
        private CustomColorBar _selectedColorBarItem;
        private bool _areSlidersLocked;
        private double _highlightValue;
        private double _baseValue;
        private Color _originalBaseColor;
        private Color _originalHighlightColor;

        /// <summary>
        /// Gets or sets the gradient highlight.
        /// </summary>
        /// <value>
        /// The gradient highlight.
        /// </value>
        public LinearGradient GradientHighlight
        {
            get { return _gradientHighlight; }
            set { SetValue(ref _gradientHighlight, value); }
        }

        /// <summary>
        /// Gets or sets the gradient base.
        /// </summary>
        /// <value>
        /// The gradient base.
        /// </value>
        public LinearGradient GradientBase
        {
            get { return _gradientBase; }
            set { SetValue(ref _gradientBase, value); }
        }

        public ObservableCollection<CustomColorBar> ColorBarListItems
        {
            get { return _colorBarListItems; }
            set { SetValue(ref _colorBarListItems, value); }
        }

        public CustomColorBar SelectedColorBarItem
        {
            get { return _selectedColorBarItem; }
            set
            {
                SetValue(ref _selectedColorBarItem, value);
                // Runs after the field is stored, so a load-on-demand bar gets its colors loaded
                // before the gradients below read them.
                if (_selectedColorBarItem is LoadOnDemandColorBar colorBarLOD && !colorBarLOD.IsLoaded)
                {
                    colorBarLOD.Load();
                }

                // Two or more colors are used as they are; one color is doubled into a flat
                // two-stop gradient (BaseColors {Red} gives {Red, Red}); a null bar or an empty
                // array falls back to gray-to-gray. This runs even when SetValue returned early
                // for the same item, so reselecting a bar rebuilds both gradients.
                GradientBase =new LinearGradient(Orientation.Horizontal, value?.BaseColors is { Length: >=2 } ? value.BaseColors : value is { BaseColors.Length: 1 } ? new[] { value.BaseColors[0], value.BaseColors[0] } : new [] { Colors.Gray, Colors.Gray });
                GradientHighlight = new LinearGradient(Orientation.Horizontal, value?.HighlightColors is { Length: >= 2 } ? value.HighlightColors : value is { HighlightColors.Length: 1 } ? new[] { value.HighlightColors[0], value.HighlightColors[0] } : new[] { Colors.Gray, Colors.Gray });

                // A null selection unlocks the sliders.
                AreSlidersLocked = value?.AreSlidersLocked ?? false;
            }
        }
        public bool AreSlidersLocked
        {
            get { return _areSlidersLocked; }
            set
            {
                SetValue(ref _areSlidersLocked, value);

                // If sliders get locked, align the values.
                if (value && _baseValue != _highlightValue)
                {
                    // The lock field is already set here, so the BaseValue setter sees the lock,
                    // finds the highlight equal to the new value and stops.
                    BaseValue = _highlightValue;
                }
            }
        }

        public double HighlightValue
        {
            get { return _highlightValue; }
            set
            {
                SetValue(ref _highlightValue, value);
                // If sliders are locked, update the BaseValue as well.
                if (AreSlidersLocked && _baseValue != value)
                {
                    // The != checks end the mutual updates: HighlightValue = 5 stores 5, sets
                    // BaseValue = 5, whose setter finds the highlight already 5 and stops.
                    BaseValue = value;
                }
            }
        }

        public double BaseValue
        {
            get { return _baseValue; }
            set
            {
                SetValue(ref _baseValue, value);
                // If sliders are locked, update the HighlightValue as well.
                if (AreSlidersLocked && _highlightValue != value)
                {
                    // Mirrors the highlight setter, so either slider drives the other while
                    // locked.
                    HighlightValue = value;
                }
            }
        }

        public Color OriginalHighlightColor
        {
            get { return _originalHighlightColor; }
            set {SetValue(ref _originalHighlightColor, value);}
        }
        public Color OriginalBaseColor
        {
            get { return _originalBaseColor; }
            set { SetValue(ref _originalBaseColor, value); }
        }

        /// <summary>
        /// Builds a new vertical gray gradient on every read, so no instance is shared between
        /// callers.
        /// </summary>
        public LinearGradient DefaultGradient => new LinearGradient(Orientation.Vertical, new[] { Colors.Gray, Colors.Gray });

        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so for reference types such as LinearGradient the
            // event fires unless the type defines its own equality.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
        #endregion INotify 
    }
}
