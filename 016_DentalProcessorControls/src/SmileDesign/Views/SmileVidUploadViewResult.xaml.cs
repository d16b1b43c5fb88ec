/*
 * Shows the result of a video upload as a QR code and two actions. Setting VideoMetaData runs a
 * change callback that builds a QR image from its Url and puts it into QrCodeImage. One button
 * opens the Url through the shell, showing a translated message box on failure, and another copies
 * the Url to the clipboard.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalConfig.Extensions;
using DentalData.SmileDesign.Helpers;
using DentalData.Utils;

namespace DentalProcessorControls.SmileDesign.Views;

public partial class SmileVidUploadViewResult : UserControl
{
	/// <summary>
	/// The change callback runs on every new value, including null, which clears the QR image.
	/// </summary>
	public static readonly DependencyProperty VideoMetaDataProperty = DependencyProperty.Register(nameof(VideoMetaData), typeof(SmileVideoGeneratedVideoMetaData), typeof(SmileVidUploadViewResult), new PropertyMetadata(OnVideoMetaDataChanged));

	public static readonly DependencyProperty ShowCloseSmileVidButtonProperty = DependencyProperty.Register(nameof(ShowCloseSmileVidButton), typeof(bool), typeof(SmileVidUploadViewResult), new PropertyMetadata(false, OnShowCloseSmileVidButtonChanged));

	public SmileVidUploadViewResult()
	{
		InitializeComponent();
	}

	public bool ShowCloseSmileVidButton
	{
		get => (bool)GetValue(ShowCloseSmileVidButtonProperty);
		set => SetValue(ShowCloseSmileVidButtonProperty, value);
	}

	public SmileVideoGeneratedVideoMetaData VideoMetaData
	{
		get => (SmileVideoGeneratedVideoMetaData)GetValue(VideoMetaDataProperty);
		set => SetValue(VideoMetaDataProperty, value);
	}

	/// <summary>
	/// Built anew on each read, not cached; null when metadata or Url is missing or the provider
	/// returns no bitmap.
	/// </summary>
	public System.Windows.Media.ImageSource QrCode
	{
		get
		{
			if ((VideoMetaData == null) || VideoMetaData.Url.IsNullOrEmpty())
			{
				return null;
			}

			Bitmap qrCode = QrCodeProvider.CreateQrCode(VideoMetaData.Url, 20);

			return qrCode?.ToBitmapSource();
		}
	}

	private static void OnVideoMetaDataChanged(DependencyObject smileVidUploadViewResultDependencyObject, DependencyPropertyChangedEventArgs eventArgs)
	{
		SmileVidUploadViewResult smileVidUploadViewResult = (SmileVidUploadViewResult)smileVidUploadViewResultDependencyObject;
		// Assigned to the element directly rather than bound, so the image follows VideoMetaData
		// only through this callback.
		smileVidUploadViewResult.QrCodeImage.Source = smileVidUploadViewResult.QrCode;
	}

	private static void OnShowCloseSmileVidButtonChanged(DependencyObject smileVidUploadViewResultDependencyObject,
		DependencyPropertyChangedEventArgs eventArgs)
	{
		SmileVidUploadViewResult smileVidUploadViewResult =
			(SmileVidUploadViewResult)smileVidUploadViewResultDependencyObject;
		smileVidUploadViewResult.ShowCloseSmileVidButton = (bool)eventArgs.NewValue;
	}

	private void OpenUrlInBrowserButton_OnClick(object sender, RoutedEventArgs e)
	{
		OpenUrlInBrowser(VideoMetaData.Url);
	}

	private void OpenUrlInBrowser(string url)
	{
		try
		{
			// Throwing here sends an empty or null Url to the catch below, so it shows the same
			// message as a failed process start.
			if (url.IsNullOrEmpty())
			{
				throw new Exception();
			}

			// UseShellExecute lets the operating system choose the handler registered for the Url.
			ProcessStartInfo processStartInfo = new ProcessStartInfo(url) { UseShellExecute = true };
			Process.Start(processStartInfo);
		}
		catch
		{
			SolverenMessageBox.Show(ConfigBase.Translation["SmileDesign.SmileVid.OpenUrl.Failed.Text"], ConfigBase.Translation["SmileDesign.SmileVid.OpenUrl.Failed.Caption"], MessageBoxButton.OK);
		}
	}

	private void CopyUrlToClipboardButton_OnClick(object sender, RoutedEventArgs e)
	{
		Clipboard.SetText(VideoMetaData.Url);
	}
}
