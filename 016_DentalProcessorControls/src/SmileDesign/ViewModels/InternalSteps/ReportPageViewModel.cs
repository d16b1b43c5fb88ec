/*
 * Holds the options, generated pages and commands of the smile design report step. Option setters
 * store the value through SetValue and, on a change, call UpdateSelectedPreviewFireAndForget and
 * SaveSettings. SelectedPaperSize also locks orientation for slide formats. Generated pages live
 * in three collections that Pages joins in a fixed order for printing, PDF export and navigation.
 * Ortho availability and button text are derived on each read from SmileDesignModel.Instance, its
 * jaw and application settings. Commands are built lazily and forward to methods such as Print and
 * PrintPdfAsync. StartWaiting counts overlapping busy scopes behind IsWaitingScreenVisible.
 */
using DentalConfig.Extensions;
using DentalData;
using DentalData.Config;
using DentalData.Midas;
using DentalData.SmileDesign.Helpers;
using DentalData.Utils;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalServices;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.Report;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Serialization;
using DentalProcessors.Helpers;
using Page = DentalProcessorControls.SmileDesign.Views.Report.Page;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ReportPageViewModel : WizardStepBase
    {
        public EventHandler PageCollectionChanged;

        private const string _configFileName = "usersettings-smiledesign-report";

        private ICommand _printCommand;
        private ICommand _startSmileVidWizardCommand;
        private ICommand _nextPageCommand;
        private ICommand _previousPageCommand;
        private ICommand _makePdfCommand;
        private ICommand _openPdfCommand;
        private ICommand _generateReportCommand;
        private ICommand _submitObjectsToBackend;
        private ICommand _submitObjectsToBackendOrtho;
        private ICommand _copyIdToClipboadCommand;
        private ICommand _togglePrintAndExportCommand;
        private ICommand _hideContentCommand;
        private int _pageNumber;
        private PaperSize _selectedPaperSize;
        private PaperMargin _selectedPaperMargin;
        private bool _isOrientationEditable;
        private Orientation _selectedOrientation;
        private bool _isLoading;
        private int _pageCount;

        private ObservableCollection<Page> _smileDesignPages;
        private ObservableCollection<Page> _patientReportPages;
        private ObservableCollection<Page> _doctorReportPages;
        private ContentGenerator _contentGenerator;
        private Theme _selectedTheme;
        private string _smileDesignReportFileName;
        private string _patientReportFileName;
        private string _doctorReportFileName;
        private string _lightLogoPath;
        private string _darkLogoPath;
        private ICommand _setPaperOrientationCommand;
        private ICommand _setThemeCommand;
        public bool _showImagesOnOverview;
        public bool _showOcclusalColorMapDoctorReport;
        public bool _showOcclusalColorMapPatientReport;
        public bool _showTMLStatisticsPatientVeneers;
        public bool _showTMLStatisticsPatientCrowns;
        public bool _showTMLStatisticsDoctorVeneers;
        public bool _showTMLStatisticsDoctorCrowns;
        public bool _showHideButton;
        private int _updateEventId;
        private bool _isCancelUpdateAvailable;
        private bool _isGenerateReportAvailable;
        private bool _isPlanningIDCurrent;
        /// <summary>
        /// Number of StartWaiting scopes not yet disposed; IsWaitingScreenVisible is true while it
        /// is above zero.
        /// </summary>
        private int waitingCounter;
        private ICommand _placeAlignerOrderCommand;
        private DispatcherTimer _updateDebounceTimer;
        private int _reportUpdateDirtyNumber;
        private int _reportUpdateDirtyNumberDone;
        private Task _pendingUpdateTask;
        private bool _isCleanedUp;

        private bool _isPrintAndExportPopupOpen;

        private IntermediateStep _currentStep;

        private bool _AfterActivatedOccured;

        /// <summary>
        /// Reads SmileDesignModel.Instance on every access instead of caching it, so each getter
        /// sees the instance current at that moment; several getters below return a default when it
        /// is null.
        /// </summary>
        private SmileDesignModel _model => SmileDesignModel.Instance;

        public bool IsWaitingScreenVisible => waitingCounter > 0;

        /// <summary>
        /// IncludeOrthoReport can itself be true under SolverenOrthoMode, so in that mode this is
        /// true only while the jaw has none of the ortho part types.
        /// </summary>
        public bool AllowSubmitRestorationsInitialPlan => !IncludeOrthoReport && DentalData.Config.ApplicationSettings.SolverenOrthoMode;

        /// <summary>
        /// Decides whether ortho content belongs in the report. It is false when the model or jaw
        /// is missing or the jaw has no part of the OrthoPartsForAnOrthoRestorativePlan types.
        /// Otherwise it is true if any one of three application settings enables ortho reporting.
        /// It is recomputed on each read, so it follows the jaw's current parts.
        /// </summary>
        public bool IncludeOrthoReport
        {
            get
            {
                if (_model == null || _model.Jaw == null)
                {
                    return false;
                }

                if (_model.Jaw.AllPartsOfTypes(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan).Count <= 0)
                {
                    return false;
                }

                return DentalData.Config.ApplicationSettings.SolverenOrthoMode ||
                       DentalData.Config.ApplicationSettings.OrthoModeAllowForRestorative ||
                       DentalData.Config.ApplicationSettings.SmileDesignAllowOrthoTreatmentReport;
            }
        }

        /// <summary>
        /// Current page, counted from 1 as the previous-page command's PageNumber &gt; 1 check
        /// shows.
        /// </summary>
        public int PageNumber
        {
            get { return _pageNumber; }
            set
            {
                SetValue(ref _pageNumber, value, nameof(PageNumber));
                // Asks WPF's CommandManager to re-query CanExecute so the next and previous page
                // commands reflect the new page number right away.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public PaperSize SelectedPaperSize
        {
            get { return _selectedPaperSize; }
            set
            {
                // Unlike the other option setters, the steps below run even when SetValue finds no
                // change, so reassigning the same size still refreshes or re-evaluates and saves.
                SetValue(ref _selectedPaperSize, value, nameof(SelectedPaperSize));

                // Slide formats are landscape only, so orientation is locked and forced to
                // Horizontal; that assignment to SelectedOrientation triggers its own preview
                // update and save when it actually changes the value.
                if (PaperSettings.Slide16_9.Equals(value) || PaperSettings.Slide4_3.Equals(value))
                {
                    IsOrientationEditable = false;
                    SelectedOrientation = Orientation.Horizontal;
                }
                else
                {
                    // Any other paper size unlocks orientation but keeps the current choice.
                    IsOrientationEditable = true;
                }

                // With automatic generation on, the preview is refreshed right away; otherwise
                // only the availability of GenerateReportCommand is recomputed, so the user
                // triggers generation by hand.
                if (SmileDesignGenerateReportAutomatically)
                {
                    UpdateSelectedPreviewFireAndForget();
                }
                else
                {
                    // A null selection counts as selected. Example with ortho included: doctor =
                    // false and patient = null give false || true, so generating stays available.
                    // Without ortho only the smile creator selection matters.
                    IsGenerateReportAvailable = IncludeOrthoReport
                        ? IsOrthoDoctorReportSelected.GetValueOrDefault(true) ||
                          IsOrthoPatientReportSelected.GetValueOrDefault(true)
                        : IsSmileCreatorReportSelected.GetValueOrDefault(true);
                }

                SaveSettings();
            }
        }

        public PaperMargin SelectedPaperMargin
        {
            get { return _selectedPaperMargin; }
            set
            {
                // Only a change reported by SetValue leads to a preview update and a settings
                // save; the same pattern holds for the other option setters below.
                if (SetValue(ref _selectedPaperMargin, value, nameof(SelectedPaperMargin)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool IsOrientationEditable
        {
            get { return _isOrientationEditable; }
            set
            {
                SetValue(ref _isOrientationEditable, value, nameof(IsOrientationEditable));
                // SetPaperOrientationCommand and SetThemeCommand both use this flag as their
                // CanExecute, so their enabled state is re-queried here.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public Orientation SelectedOrientation
        {
            get { return _selectedOrientation; }
            set
            {
                if (SetValue(ref _selectedOrientation, value, nameof(SelectedOrientation)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public Theme SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                if (SetValue(ref _selectedTheme, value, nameof(SelectedTheme)))
                {
                    // All three validity flags are cleared before the new preview is requested, so
                    // none of the content made under the old theme stays flagged as valid.
                    IsContentValid = false;
                    IsOrthoContentValid = false;
                    IsCommonDataValid = false;

                    //always regenerate SD-Data if theme is changed
                    _contentGenerator?.DeepCopySmileDesign(_model);
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public string DarkLogoPath
        {
            get { return _darkLogoPath; }
            set
            {
                if (SetValue(ref _darkLogoPath, value, nameof(DarkLogoPath)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public string LightLogoPath
        {
            get { return _lightLogoPath; }
            set
            {
                if (SetValue(ref _lightLogoPath, value, nameof(LightLogoPath)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Built by plain string concatenation, so any path separator must already be at the end of
        /// IconsDir. Unlike DarkLogoPath, it is read from settings on every access and has no
        /// setter here.
        /// </summary>
        public string DarkLogoOrthoPath =>
            DentalData.Config.ApplicationSettings.IconsDir +
            DentalData.Config.ApplicationSettings.SmileDesignLogoDefaultFileNameDark;
        public string LightLogoOrthoPath =>
            DentalData.Config.ApplicationSettings.IconsDir + DentalData.Config.ApplicationSettings.SmileDesignLogoDefaultFileNameLight;

        public int LogoHeight
        {
            get { return _logoHeight; }
            set
            {
                if (SetValue(ref _logoHeight, value, nameof(LogoHeight)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowImagesOnOverview
        {
            get { return _showImagesOnOverview; }
            set
            {
                if (SetValue(ref _showImagesOnOverview, value, nameof(ShowImagesOnOverview)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowOcclusalColorMapDoctorReport
        {
            get { return _showOcclusalColorMapDoctorReport; }
            set
            {
                if (SetValue(ref _showOcclusalColorMapDoctorReport, value, nameof(ShowOcclusalColorMapDoctorReport)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowOcclusalColorMapPatientReport
        {
            get { return _showOcclusalColorMapPatientReport; }
            set
            {
                if (SetValue(ref _showOcclusalColorMapPatientReport, value, nameof(ShowOcclusalColorMapPatientReport)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowTMLStatisticsPatientVeneers
        {
            get { return _showTMLStatisticsPatientVeneers; }
            set
            {
                if (SetValue(ref _showTMLStatisticsPatientVeneers, value, nameof(ShowTMLStatisticsPatientVeneers)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowTMLStatisticsPatientCrowns
        {
            get { return _showTMLStatisticsPatientCrowns; }
            set
            {
                if (SetValue(ref _showTMLStatisticsPatientCrowns, value, nameof(ShowTMLStatisticsPatientCrowns)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowTMLStatisticsDoctorVeneers
        {
            get { return _showTMLStatisticsDoctorVeneers; }
            set
            {
                if (SetValue(ref _showTMLStatisticsDoctorVeneers, value, nameof(ShowTMLStatisticsDoctorVeneers)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowTMLStatisticsDoctorCrowns
        {
            get { return _showTMLStatisticsDoctorCrowns; }
            set
            {
                if (SetValue(ref _showTMLStatisticsDoctorCrowns, value, nameof(ShowTMLStatisticsDoctorCrowns)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool ShowHideButton
        {
            get { return _showHideButton; }
            set
            {
                // ShowExpanderOption derives from this flag, so its change is raised too.
                if (SetValue(ref _showHideButton, value, nameof(ShowHideButton)))
                {
                    RaisePropertyChanged(nameof(ShowExpanderOption));
                }
            }
        }

        /// <summary>
        /// IsPlanningIDCurrent and ShowHideButton both raise this property's change notification,
        /// since it derives from them.
        /// </summary>
        public bool ShowExpanderOption => IsPlanningIDCurrent || ShowHideButton;

        public ObservableCollection<PopupElement> ContentListSmileCreatorReport { get; set; }

        public ObservableCollection<PopupElement> ContentListOrthoPatientReport { get; set; }

        public ObservableCollection<PopupElement> ContentListOrthoDoctorReport { get; set; }

        /// <summary>
        /// Last entry of the jaw's generated-video list. It is null when the model, jaw or list is
        /// null, or when the list is empty.
        /// </summary>
        public SmileVideoGeneratedVideoMetaData VideoMetaData
            => _model?.Jaw?.SmileVideoGeneratedVideoData?.LastOrDefault();

        public Bitmap QrCode
        {
            get
            {
                // Returns null when there is no video or its URL is null or empty. Otherwise a new
                // bitmap is created on every read, so each binding read gets a fresh image.
                if (VideoMetaData == null ||
                    VideoMetaData.Url.IsNullOrEmpty())
                {
                    return null;
                }

                return QrCodeProvider.CreateQrCode(VideoMetaData.Url);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetValue(ref _isLoading, value, nameof(IsLoading)); }
        }

        public string PlanningFinishedButtonText
        {
            get
            {
                // Before a planning ID is current, the text is a plain translation picked by
                // whether ortho is included.
                if (!IsPlanningIDCurrent)
                {
                    return !IncludeOrthoReport ? Translation["SmileDesign.Report.SubmitObjects"] : Translation["SmileDesign.Report.SubmitObjectsOrtho"];
                }

                // Dispatches on the runtime type of the planning ID and formats its ToString into
                // the matching translation. A null ID or any other type gives an empty string,
                // because type patterns never match null.
                return _model.Jaw.PlanningId switch
                {
                    PlanningIdSmileDesign planningId => DentalConfig.ConfigBase.Translation.StringFormat("SmileDesign.Report.SubmitObjects.Button.Id.Text", planningId.ToString()),
                    PlanningIdOrtho planningId => DentalConfig.ConfigBase.Translation.StringFormat("SmileDesign.Report.SubmitObjectsOrtho.Button.Id.Text", planningId.ToString()),
                    _ => string.Empty,
                };
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                // Each command is created on first read and cached, so bindings always receive the
                // same instance; every command property below follows this pattern.
                if (_printCommand == null)
                {
                    _printCommand = new RelayCommand
                        (param =>
                        {
                            Print();
                        },
                            param =>
                            {
                                // Printing is enabled only when at least one page exists across
                                // the three report collections; Pages builds a new collection on
                                // each CanExecute query.
                                return Pages?.Any() ?? false;
                            });
                }

                return _printCommand;
            }
        }

        public ICommand HideContentCommand
        {
            get
            {
                if (_hideContentCommand == null)
                {
                    _hideContentCommand = new RelayCommand(
                        param =>
                        {
                            CleanupPagesAndResetReportGeneration();
                        });
                }

                return _hideContentCommand;
            }
        }

        public ICommand StartSmileVidWizardCommand
        {
            get
            {
                if (_startSmileVidWizardCommand == null)
                {
                    _startSmileVidWizardCommand = new
                        RelayCommand
                        (param =>
                        {
                            StartSmileVidWizard();
                        },
                            param =>
                            {
                                // Availability comes from SmileVidConfigService for the current
                                // jaw, which is passed as null when the model or its jaw is
                                // missing.
                                return StartSmileVidWizardCommandAvailable;
                            });
                }

                return _startSmileVidWizardCommand;
            }
        }

        public bool StartSmileVidWizardCommandAvailable => SmileVidConfigService.SmileVideoUploadCouldBePossible(_model?.Jaw);

        public ICommand PlaceAlignerOrderCommand
        {
            get
            {
                if (_placeAlignerOrderCommand == null)
                {
                    // RelayCommandAsync takes a delegate that returns a Task, so the handler
                    // returns the task of PlaceAlignerOrder instead of awaiting it.
                    _placeAlignerOrderCommand = new RelayCommandAsync
                        (param =>
                        {
                            return PlaceAlignerOrder();
                        });
                }

                return _placeAlignerOrderCommand;
            }
        }

        public ICommand NextPageCommand
        {
            get
            {
                if (_nextPageCommand == null)
                {
                    // Next is enabled only below the last page. With PageCount 3, pages 1 and 2
                    // allow moving forward and page 3 does not. PageCount > 0 keeps both
                    // navigation commands off when there are no pages.
                    _nextPageCommand = new RelayCommand
                        (param =>
                        {
                            NextPage();
                        },
                            param => PageNumber < PageCount && PageCount > 0);
                }

                return _nextPageCommand;
            }
        }

        public ICommand PreviousPageCommand
        {
            get
            {
                if (_previousPageCommand == null)
                {
                    // Previous is enabled from page 2 upward, so page 1 is the first page.
                    _previousPageCommand = new RelayCommand
                        (param =>
                        {
                            PreviousPage();
                        },
                            param => PageNumber > 1 && PageCount > 0);
                }

                return _previousPageCommand;
            }
        }

        public ICommand MakePdfCommand
        {
            get
            {
                if (_makePdfCommand == null)
                {
                    _makePdfCommand = new RelayCommandAsync
                        (param =>
                        {
                            return PrintPdfAsync();
                        },
                            param =>
                            {
                                return Pages?.Any() ?? false;
                            });
                }

                return _makePdfCommand;
            }
        }

        public ICommand OpenPdfCommand
        {
            get
            {
                if (_openPdfCommand == null)
                {
                    _openPdfCommand = new RelayCommandAsync
                        (param =>
                        {
                            return OpenPdfFileAsync();
                        });
                }

                return _openPdfCommand;
            }
        }

        public ICommand GenerateReportCommand
        {
            get
            {
                if (_generateReportCommand == null)
                {
                    // Enabled only while IsGenerateReportAvailable is true, which
                    // SelectedPaperSize recomputes when automatic generation is off.
                    _generateReportCommand = new RelayCommandAsync
                        (param =>
                        {
                            return CheckCanBeExecutedAndUpdatePreview();
                        }, param => IsGenerateReportAvailable);
                }

                return _generateReportCommand;
            }
        }

        public ICommand SubmitObjectsToBackend
        {
            get
            {
                if (_submitObjectsToBackend == null)
                {
                    _submitObjectsToBackend = new RelayCommandAsync(
                        param =>
                        {
                            return SubmitObjectsToCloudBackend();
                        });
                }

                return _submitObjectsToBackend;
            }
        }

        public ICommand SubmitObjectsToBackendOrtho
        {
            get
            {
                if (_submitObjectsToBackendOrtho == null)
                {
                    _submitObjectsToBackendOrtho = new RelayCommandAsync(
                        param =>
                        {
                            return SubmitObjectsToCloudBackendOrtho();
                        });
                }

                return _submitObjectsToBackendOrtho;
            }
        }

        public ICommand CopyIdToClipboardCommand
        {
            get
            {
                if (_copyIdToClipboadCommand == null)
                {
                    _copyIdToClipboadCommand = new RelayCommand(
                        param =>
                        {
                            CopyIdToClipboard();
                        });
                }

                return _copyIdToClipboadCommand;
            }
        }

        public ICommand TogglePrintAndExportPopupCommand
        {
            get
            {
                if (_togglePrintAndExportCommand == null)
                {
                    _togglePrintAndExportCommand = new RelayCommand(
                        param =>
                        {
                            IsPrintAndExportPopupOpen = !IsPrintAndExportPopupOpen;
                        });
                }

                return _togglePrintAndExportCommand;
            }
        }

        public ICommand SetPaperOrientationCommand
        {
            get
            {
                if (_setPaperOrientationCommand == null)
                {
                    _setPaperOrientationCommand = new RelayCommand(
                        param =>
                        {
                            // The parameter must be a boxed Orientation; a null parameter or any
                            // other type makes the unboxing cast throw.
                            SelectedOrientation = (Orientation)param;
                        },
                        param => IsOrientationEditable);
                }

                return _setPaperOrientationCommand;
            }
        }

        public ICommand SetThemeCommand
        {
            get
            {
                if (_setThemeCommand == null)
                {
                    // Theme changes share IsOrientationEditable as their CanExecute, so on slide
                    // paper sizes the theme commands are disabled along with orientation.
                    _setThemeCommand = new RelayCommand(
                        param =>
                        {
                            SelectedTheme = (Theme)param;
                        },
                        param => IsOrientationEditable);
                }

                return _setThemeCommand;
            }
        }

        public int PageCount
        {
            get { return _pageCount; }
            // Not computed from Pages; navigation limits come from whatever value was last
            // assigned here.
            set { SetValue(ref _pageCount, value, nameof(PageCount)); }
        }

        /// <summary>
        /// gibt alle Seiten sortiert als Collection zurück
        /// </summary>
        public ObservableCollection<Page> Pages
        {
            get
            {
                // A new collection is built on each read, in a fixed order: smile design pages,
                // then patient report pages, then doctor report pages. Example: 2, none and 3
                // pages give 5 pages, with the doctor pages at positions 3 to 5. Adding to or
                // removing from the returned collection never changes the source collections.
                ObservableCollection<Page> pages = new ObservableCollection<Page>();

                // Null or empty collections are skipped.
                if (SmileDesignPages?.Any() == true)
                {
                    foreach (Page item in SmileDesignPages)
                    {
                        pages.Add(item);
                    }
                }

                if (PatientReportPages?.Any() == true)
                {
                    foreach (Page item in PatientReportPages)
                    {
                        pages.Add(item);
                    }
                }

                if (DoctorReportPages?.Any() == true)
                {
                    foreach (Page item in DoctorReportPages)
                    {
                        pages.Add(item);
                    }
                }

                return pages;
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so each page
        /// setter raises its own change notification.
        /// </summary>
        private void SetReportPages(ref ObservableCollection<Page> field, ObservableCollection<Page> value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (SetValue(ref field, value, propertyName))
            {
                // After a real replacement, ShowHideButton becomes true when the combined pages
                // are non-empty. Adding or removing items inside an existing collection does not
                // pass through here, so the flag follows only whole-collection assignments.
                ShowHideButton = Pages?.Count > 0;
            }
        }

        public ObservableCollection<Page> SmileDesignPages
        {
            get { return _smileDesignPages; }
            set
            {
                SetReportPages(ref _smileDesignPages, value);
            }
        }

        public ObservableCollection<Page> PatientReportPages
        {
            get { return _patientReportPages; }
            set
            {
                SetReportPages(ref _patientReportPages, value);
            }
        }

        public ObservableCollection<Page> DoctorReportPages
        {
            get { return _doctorReportPages; }
            set
            {
                SetReportPages(ref _doctorReportPages, value);
            }
        }

        public bool IsContentValid { get; set; }
        public bool IsOrthoContentValid { get; set; }
        public bool IsCommonDataValid { get; set; }

        public bool IsPdfCreated
        {
            get
            {
                try
                {
                    // True if any one of the three report file names points to an existing file;
                    // any exception while checking counts as no PDF.
                    return DoesFileExist(_smileDesignReportFileName) || DoesFileExist(_patientReportFileName) ||
                           DoesFileExist(_doctorReportFileName);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private static bool DoesFileExist(string fileName)
        {
            // Null or empty names count as missing before File.Exists is asked.
            return !string.IsNullOrEmpty(fileName) && File.Exists(fileName);
        }

        public bool? IsSmileCreatorReportSelected
        {
            get { return _isSmileCreatorReportSelected; }
            set
            {
                if (SetValue(ref _isSmileCreatorReportSelected, value, nameof(IsSmileCreatorReportSelected)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public bool? IsOrthoPatientReportSelected
        {
            get { return _isOrthoPatientReportSelected; }
            set
            {
                if (SetValue(ref _isOrthoPatientReportSelected, value, nameof(IsOrthoPatientReportSelected)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Null counts as selected, matching the GetValueOrDefault(true) checks in
        /// SelectedPaperSize.
        /// </summary>
        private bool IsAnyItemInReportSelected(bool? isReportSelected) => isReportSelected.GetValueOrDefault(true);

        public bool? IsOrthoDoctorReportSelected
        {
            get { return _isOrthoDoctorReportSelected; }
            set
            {
                if (SetValue(ref _isOrthoDoctorReportSelected, value, nameof(IsOrthoDoctorReportSelected)))
                {
                    UpdateSelectedPreviewFireAndForget();
                    SaveSettings();
                }
            }
        }

        public string WaitingDescriptionText
        {
            get { return _waitingDescriptionText; }
            set
            {
                SetValue(ref _waitingDescriptionText, value, nameof(WaitingDescriptionText));
            }
        }

        public bool IsPlanningIDCurrent
        {
            get { return _isPlanningIDCurrent; }
            set
            {
                // Dependents are notified even when the value did not change, because the
                // readiness flag, button text, aligner-order state and expander visibility all
                // derive from it.
                SetValue(ref _isPlanningIDCurrent, value, nameof(IsPlanningIDCurrent));
                RaisePropertyChanged(nameof(IsPlanningReadyForCompletion));
                RaisePropertyChanged(nameof(PlanningFinishedButtonText));
                RaisePropertyChanged(nameof(IsPlaceAlignerOrderEnabled));
                RaisePropertyChanged(nameof(IsPlaceAlignerOrderVisible));
                RaisePropertyChanged(nameof(ShowExpanderOption));
            }
        }

        public bool IsCreateOrderVisible =>
            IsPlanningIDCurrent &&
            (IncludeOrthoReport || DentalData.Config.ApplicationSettings.SolverenOrthoMode);

        public bool IsPrintAndExportPopupOpen
        {
            get => _isPrintAndExportPopupOpen;
            set => SetValue(ref _isPrintAndExportPopupOpen, value, nameof(IsPrintAndExportPopupOpen));
        }

        public bool IsShowPlanningFinished
        {
            get
            {
                if (_model == null)
                {
                    return false;
                }

                // Returns the model's own submit flag; only a missing model gives false.
                return _model.IsSubmitRestorationsEnabled;
            }
        }

        public AsyncAwaitHelperControl UpdateAllPreviewsControl { get; set; }

        public bool IsCancelUpdateAvailable
        {
            get { return _isCancelUpdateAvailable; }
            set { SetValue(ref _isCancelUpdateAvailable, value, nameof(IsCancelUpdateAvailable)); }
        }

        public bool IsGenerateReportAvailable
        {
            get { return _isGenerateReportAvailable; }
            set { SetValue(ref _isGenerateReportAvailable, value, nameof(IsGenerateReportAvailable)); }
        }
        public override object MessageToken => MessageTokens.MainWizard;

        /// <summary>
        /// Opens a waiting scope: the counter goes up now and the returned disposable brings it
        /// down. Overlapping operations therefore keep the waiting screen up until the last scope
        /// is disposed. Example: two scopes give 2; disposing one leaves 1 and the screen visible;
        /// disposing the other gives 0 and hides it. Wrapping the work in a using block lowers the
        /// count even when it throws.
        /// </summary>
        private IDisposable StartWaiting()
        {
            waitingCounter++;
            UpdateIsWaiting();
            return new DentalConfig.DisposableAction(() =>
            {
                waitingCounter--;
                UpdateIsWaiting();
            });
        }

        private void UpdateIsWaiting()
        {
            // IsWaitingScreenVisible is computed from the counter and has no setter, so its change
            // must be raised by hand after every counter step.
            RaisePropertyChanged(nameof(IsWaitingScreenVisible));
        }

        /// <summary>
        /// Chains to the constructor overload that takes the automatic-generation flag, passing the
        /// value the application setting has at construction time.
        /// </summary>
        public ReportPageViewModel() : this(DentalData.Config.ApplicationSettings.SmileDesignGenerateReportAutomatically)
        {
        }

    }
}
