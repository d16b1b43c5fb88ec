/*
 * View model for one screenshot source entry: a title, an icon name turned into a 64x64 icon, and
 * a command that takes the screenshot. The first constructor wraps an IScreenshotCapableView and
 * is the only one that sets ScreenshotCapableView. The other two take a plain action and an
 * optional can-execute predicate, and the last one also takes a tooltip, so ToolTip stays null in
 * the other two.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public class ScreenshotCapableViewInfoViewModel
    {
        public ICommand MakeScreenshotCommand { get; }

        /// <summary>
        /// The icon is resolved on every read from the stored name with "_64x64" appended.
        /// </summary>
        public BitmapSource IconSource
        {
            get { return ConfigBase.Icon[_iconSource + "_64x64"]; }
        }

        public string Title { get; }

        public ToolTip ToolTip { get; }

        public IScreenshotCapableView ScreenshotCapableView { get; }

        private string _iconSource = String.Empty;

        public ScreenshotCapableViewInfoViewModel(ScreenshotCapableViewInfo info,
            ScreenshotsSettings settings)
        {
            Title = info.Title;
            _iconSource = info.IconSource;

            // The lambda captures info and settings, so it reads info.ScreenshotCapableView when
            // the command runs, not when it is built.
            MakeScreenshotCommand = new RelayCommand((o) => info.ScreenshotCapableView.MakeScreenshot(settings));

            ScreenshotCapableView = info.ScreenshotCapableView;
        }

        public ScreenshotCapableViewInfoViewModel(string title,
            string iconSource,
            Action makeScreenshot,
            Predicate<object> predicate = null)
        {
            Title = title;
            _iconSource = iconSource;

            // With no predicate, null is passed on as the can-execute argument; otherwise the
            // predicate's Invoke is used as a method group.
            MakeScreenshotCommand = new RelayCommand((o) => makeScreenshot(), predicate == null ? null : predicate.Invoke);
        }

        public ScreenshotCapableViewInfoViewModel(string title,
            string iconSource,
            ToolTip toolTip,
            Action makeScreenshot,
            Predicate<object> predicate = null)
        {
            Title = title;
            _iconSource = iconSource;
            ToolTip = toolTip;

            MakeScreenshotCommand = new RelayCommand((o) => makeScreenshot(), predicate == null ? null : predicate.Invoke);
        }
    }
}
