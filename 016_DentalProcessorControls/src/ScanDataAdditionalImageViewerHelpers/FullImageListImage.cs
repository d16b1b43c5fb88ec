/*
 * Keeps one 46x46 WPF Image per ImageInfo, creating each control the first time its ImageInfo is
 * made visible and reusing it afterwards. Setting VisibleImageInfo swaps VisibleImage to that
 * cached control, which raises PropertyChanged, as IsSelected does. Dispose detaches the Tag and
 * the constructor's mouse handlers from every cached control.
 */
using DentalData.Scanning.Metadata._2D.Common;
using System.Collections.Generic;
using System.Windows.Media;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace DentalProcessorControls.ScanDataAdditionalImageViewerHelpers
{
	public class FullImageListImage : INotifyPropertyChanged, IDisposable
	{
		#region Private Members
		private Dictionary<ImageInfo, System.Windows.Controls.Image> _imageInfo2wpfImage = new Dictionary<ImageInfo, System.Windows.Controls.Image>();
		private ImageInfo _visibleImageInfo;

		public IList<ImageInfo> Images;
		private MouseEventHandler _onMouseEnter;
		private MouseEventHandler _onMouseLeave;
		private bool _selected;
		private System.Windows.Controls.Image _visibleImage;
		#endregion

		#region Properties
		public ImageInfo VisibleImageInfo
		{
			get { return _visibleImageInfo; }
			set
			{
				// Assigning the current value does nothing, so no PropertyChanged is raised for
				// VisibleImage.
				if (value != _visibleImageInfo)
				{

					System.Windows.Controls.Image image;
					if (!_imageInfo2wpfImage.TryGetValue(value, out image))
					{
						image = CreateWPFImage();
						_imageInfo2wpfImage[value] = image;
					}
					this.VisibleImage = image;

					// Stored after VisibleImage changes, so VisibleImage change handlers still see
					// the previous VisibleImageInfo.
					_visibleImageInfo = value;
				}
			}
		}
		public bool IsSelected
		{
			get { return _selected; }
			set
			{
				if (value != _selected)
				{
					_selected = value;
					OnPropertyChanged();
				}
			}
		}
		public System.Windows.Controls.Image VisibleImage
		{
			get { return _visibleImage; }
			set
			{
				_visibleImage = value;
				OnPropertyChanged();
			}
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		public FullImageListImage(IList<ImageInfo> images, ImageInfo visibleImageInfo, MouseEventHandler onMouseEnter, MouseEventHandler onMouseLeave)
		{
			this.Images = images;
			_onMouseEnter = onMouseEnter;
			_onMouseLeave = onMouseLeave;
			// Handlers are stored first because this setter may call CreateWPFImage. A null
			// visibleImageInfo equals the initial field, so no image is created.
			VisibleImageInfo = visibleImageInfo;
		}
		#region Private Methods
		private System.Windows.Controls.Image CreateWPFImage()
		{
			var image = new System.Windows.Controls.Image()
			{
				Tag = this,
				Source = null,
				Width = 46,
				Height = 46,
				Stretch = Stretch.Fill
			};
			image.MouseEnter += _onMouseEnter;
			image.MouseLeave += _onMouseLeave;
			image.Margin = new System.Windows.Thickness(1);
			return image;
		}
		#endregion

		#region PropertyChanged
		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		#endregion
		#region Dispose
		public void Dispose()
		{
			// Controls remain in the dictionary; only their links to this object and the handlers
			// are cut.
			foreach (var image in _imageInfo2wpfImage.Values)
			{
				image.Source = null;
				image.Tag = null;
				image.MouseEnter -= _onMouseEnter;
				image.MouseLeave -= _onMouseLeave;
			}
		}
		#endregion
	}
}
