/*
 * Holds everything one report page frame shows around its content. This covers page geometry, page
 * numbering, patient, dentist and planning identifiers, the watermark, the footer label, the QR
 * code, the theme, and the PageContentViewModel placed inside. Most members are plain
 * auto-properties. Only TotalPageNumber raises a change notification, and several getters are
 * computed from other members or from configuration on each read.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class PageViewModel : ViewModelBase
{
    public Thickness Margin { get; set; }
    public Size Size { get; set; }
    public Orientation Orientation { get; set; }
    public int PageNumber { get; set; }

    private int _totalPageNumber;

    public int TotalPageNumber
    {
        get => _totalPageNumber;
        set
        {
            // An unchanged total returns early, so no notification is raised.
            if (_totalPageNumber != value)
            {
                _totalPageNumber = value;
                // PageNumberText is computed, so it needs an explicit notification. PageNumber
                // raises none, so set PageNumber before TotalPageNumber and let that one
                // notification refresh both numbers.
                RaisePropertyChanged("PageNumberText");
            }
        }
    }

    /// <summary>
    /// Built on every read from the translated label and the two numbers. For example, page 3 of 5
    /// reads as the label followed by " 3 / 5".
    /// </summary>
    public string PageNumberText => DentalConfig.ConfigBase.Translation["SmileDesign.Page"] + " " + PageNumber + " / " + TotalPageNumber;

    public DateTime CreationDate { get; set; }
    public string DentistName { get; set; }
    public string PatientName { get; set; }

    public string PatientId { get; set; }

    public string SolverenOrthoId { get; set; }
    public bool SolverenOrthoIdExists { get; set; }

    public bool IsOverviewPage { get; set; }

    public int WatermarkAngle
    {
        get
        {
            // Portrait pages tilt the watermark 30 degrees, and every other orientation tilts it
            // 15 degrees.
            return Orientation == Orientation.Vertical ? -30 : -15;
        }
    }

    private double _contentWidth;

    public double ContentWidth { 
        get { return _contentWidth; } 
        set { if (_contentWidth != value) { _contentWidth = value; } } 
    }

    private double _contentHeight;

    public double ContentHeight { 
        get { return _contentHeight; } 
        set { if (_contentHeight != value) { _contentHeight = value; } } 
    }

    public int WatermarkFontSize { get; set; }

    public Thickness WatermarkMargins { get; set; }
    public string ProjectId { get; set; }

    public string ReportTypeName { get; set; }

    /// <summary>
    /// Read from the error-reporting metadata on every access, so the footer always shows the
    /// current value.
    /// </summary>
    public string EngineBuild { get => DentalConfig.ErrorReporting.GetMetaData("EngineBuildStringShort"); }

    public string FooterLabel { get => $"{ReportTypeName} - {EngineBuild}"; }

    public BitmapImage QRCode { get; set; }
    /// <summary>
    /// Needs both the application setting and a loaded QR image. A null QRCode hides the code on
    /// every page.
    /// </summary>
    bool IsQRCodeEnabled { get => DentalData.Config.ApplicationSettings.SmileDesignShowQRCodeOnReports && (QRCode is not null); }
    /// <summary>
    /// This and ShowQRCodeInOverview split on IsOverviewPage, so at most one of them is true for a
    /// page, and both are false when the QR code is disabled.
    /// </summary>
    public bool ShowQRCodeInFooter { get => IsQRCodeEnabled && IsOverviewPage == false; }
    public bool ShowQRCodeInOverview { get => IsQRCodeEnabled && IsOverviewPage == true; }

    public int LogoHeight { get; set; }

    public string PlanningIdName { get; set; }
    public string PlanningId { get; set; }
    public bool PlanningIdExists { get; set; }

    public bool IsDraftMode { get; set; }

    public string WatermarkText { get; set; }
    public string WatermarkTextColor { get; set; }

    public PageContentViewModel Content { get; set; }
    public ReportTheme Theme { get; set; }

    protected void SetValue<T>(
        ref T field,
        T value,
        [CallerMemberName] string propertyName = null)
    {
        // Uses the default equality comparer for T, so assigning an equal value raises no
        // notification.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        // propertyName is filled in by the compiler with the calling property's name.
        RaisePropertyChanged(propertyName);
    }
}
