/*
 * Hosts the upload tool window. The constructor builds the view model, sets it as DataContext and
 * logs where the window was opened from. Close requests go out through RequestClosing,
 * confirmation and disposal go to the view model, and scrolling the consent text to its end marks
 * it as read.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels;
using Image = System.Windows.Controls.Image;

namespace DentalProcessorControls.SmileDesign.Views;

/// <summary>
/// Interaction logic for SmileVidUploadView.xaml
/// </summary>
public partial class SmileVidUploadView: IDisposable, IDentalToolWindowConfirmOrRequestClosing
{
    public event RequestClosingEvent? RequestClosing;

    public SmileVidUploadView(IJaw jaw, IScene scene, Func<List<FrameworkElement>> getAllControls, [CallerFilePath] string? callerFilePath = null)
    {
        ErrorReporting.AddSessionEvent("SmileVidUploadView.Constructor");
        UIWindowsMessagingService uiMessaging = new UIWindowsMessagingService();
        // Each call fetches a fresh list of controls and removes this view from it. The helper
        // then disables the other controls while it runs, but not this one.
        Func<AsyncAwaitHelper> makeAsyncAwaitHelper = () =>
        {
            List<FrameworkElement>? allControls = getAllControls();
            allControls?.Remove(this);
        
            return new AsyncAwaitHelper(Application.Current.Dispatcher)
            {
                DisableTheseControlsWhileRunning = allControls
            };
        };
        
        SmileVidUploadViewModel viewModel = new(jaw, scene, new OpenUrlInBrowser(uiMessaging), uiMessaging, ConfigBase.Translation, CloseToolWindow, makeAsyncAwaitHelper);
        DataContext = viewModel;
        InitializeComponent();
        // Statistical log, for funnel analytics purposes
        // If we come from the menu, we know that the user is creating a new SmileVid
        string? callerFileName = Path.GetFileNameWithoutExtension(callerFilePath);
        // CallerFilePath holds the caller's source path only when the argument is omitted. For
        // example, ".../MainWindow.xaml.cs" yields "MainWindow.xaml", which contains "mainwindow"
        // and logs StartFromMainMenu, while a null path logs StartFromUnknown.
        if (callerFileName != null && callerFileName.ToLowerInvariant().Contains("mainwindow"))
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("StartFromMainMenu", "Constructor");
        }
        else if (callerFileName != null && callerFileName.ToLowerInvariant().Contains("reportpageviewmodel"))
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("StartFromSmileCreator", "Constructor");
        }
        else
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("StartFromUnknown", "Constructor");
        }
    }

    public bool ConfirmClosing()
    {
        // A missing view model gives null, which is not equal to true, so the result is false.
        return (DataContext as SmileVidUploadViewModel)?.ConfirmClosingToolWindow() == true;
    }
    
    public void Dispose()
    {
        VideoPreview?.Dispose();
        (this.DataContext as IDisposable)?.Dispose();
        SmileVidStatisticsUtil.StatisticLogsUsage("Close", "Dispose");
    }

    private void CloseToolWindow()
    {
        // The view model calls this through the callback passed to it in the constructor. With no
        // subscriber, nothing happens.
        RequestClosing?.Invoke(this);
    }

    private void ConsentScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is ScrollViewer scroll)
        {
            // Only an offset exactly equal to ScrollableHeight sets the flag, and nothing here
            // clears it again.
            if(scroll.VerticalOffset == scroll.ScrollableHeight)
            {
                if(DataContext is SmileVidUploadViewModel viewModel)
                {
                    viewModel.TextForApprovalWasRead = true;
                }
            }
        }
    }
}
