/*
 * Holds one upload status message: its type, its text, whether its view is active, and an optional
 * retry action. The action is fixed in the constructor. Its presence alone decides whether the
 * retry button is shown and whether the retry command can run, so no notification is ever needed
 * for either.
 */
using System;
using DentalData;
using DentalGUIHelper;
using DentalData.SmileDesign.Helpers;

namespace DentalProcessorControls.SmileDesign.ViewModels;

internal class SmileVidUploadStatusTextViewModel : NotifyProperty
{
    private SmileVidUploadStatusType _statusType;
    private string _statusText;
    private bool _isViewActive;
    private Action _retryButtonAction;

    public SmileVidUploadStatusType StatusType
    {
        get => _statusType;
        set
        {
            if (_statusType == value)
                return;

            _statusType = value;
            NotifyPropertyChanged(nameof(StatusType));
        }
    }

    public string StatusText
    {
        get => _statusText;
        set
        {
            if (_statusText == value)
                return;

            _statusText = value;
            NotifyPropertyChanged(nameof(StatusText));
        }
    }

    /// <summary>
    /// Same as assigning IsViewActive; an equal value raises no notification.
    /// </summary>
    public void SetIsViewActive(bool isActive)
    {
        IsViewActive = isActive;
    }
    
    public bool IsViewActive
    {
        get => _isViewActive;
        set
        {
            if(_isViewActive == value)
                return;

            _isViewActive = value;
            NotifyPropertyChanged(nameof(IsViewActive));
        }
    }

    public bool ShowRetryButton => _retryButtonAction != null;

    public SmileVidUploadStatusTextViewModel(SmileVidUploadStatusType statusType, string statusText, Action retryButtonAction = null)
    {
        _statusType = statusType;
        _statusText = statusText;
        _retryButtonAction = retryButtonAction;

        // Goes through the setter; the field starts false, so this raises an IsViewActive change.
        IsViewActive = true;
    }

    /// <summary>
    /// A new command is built on each read; its can-execute check keeps a null retry action from
    /// being invoked.
    /// </summary>
    public RelayCommand RetryButtonCommand => new(
        _ => { SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "RetryButton");
            _retryButtonAction(); },
        _ => _retryButtonAction != null
    );
}
