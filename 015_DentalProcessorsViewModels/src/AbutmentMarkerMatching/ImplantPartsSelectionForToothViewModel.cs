/*
 * Presents one tooth's implant part choices, meaning a prosthetic and optionally an implant
 * connection, by reading an ImplantPartsSelectionForToothModel and driving two injected child
 * selection view models. Connection selection is enabled only when the model carries an
 * ImplantConnectionSelectionModel; otherwise the connection members return null or false, or do
 * nothing. OnModelLoaded subscribes to the model and its sub-models so that their changes are
 * re-raised as this view model's property changes, then loads each child view model with its
 * sub-model. OnModelUnloaded removes the sub-model subscriptions and unloads the children. The
 * commands clear selections or switch the "selection ongoing" flags, which are written through the
 * models' Set calls so the subscriptions fire.
 */
namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
using DentalConfig.ComponentModel;

using DentalData;

using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using DentalProcessors.ViewModels.Interface.Selection;

using DentalConfig;
using DentalConfig.Services.FileSystem;
using DentalConfig.ViewModels;

using DentalHelperLib;

using DentalGUIHelper;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Linq;

public class ImplantPartsSelectionForToothViewModel : ViewModelWithModel<ImplantPartsSelectionForToothModel>,
                                IImplantPartsSelectionForToothViewModel
{
    /// <summary>
    /// The child view models are injected once and reused; each model load hands them the current
    /// sub-models through Load, and each unload calls Unload.
    /// </summary>
    readonly IProstheticSelectionViewModel prostheticSelectionViewModel;
    readonly IConnectionSelectionViewModel connectionSelectionViewModel;
    readonly IFileSystemService fileSystem;
    readonly ITranslationProvider translation;

    public ImplantPartsSelectionForToothViewModel(IProstheticSelectionViewModel _prostheticSelectionViewModel,
                                                  IConnectionSelectionViewModel _connectionSelectionViewModel, IFileSystemService FileSystemService, ITranslationProvider TranslationProvider)
    {
        prostheticSelectionViewModel = _prostheticSelectionViewModel;
        connectionSelectionViewModel = _connectionSelectionViewModel;
        fileSystem = FileSystemService;
        translation = TranslationProvider;
    }

    public IProstheticSelectionViewModel ProstheticSelectionViewModel => prostheticSelectionViewModel;

    /// <summary>
    /// Null when connection selection is disabled, even though the injected connection child always
    /// exists, so callers can null-check instead of testing IsConnectionSelectionEnabled.
    /// </summary>
    public IConnectionSelectionViewModel? ImplantConnectionSelectionViewModel
    {
        get
        {
            if (!IsConnectionSelectionEnabled)
            {
                return null;
            }

            return connectionSelectionViewModel;
        }
    }

    public string ToothNumber => ModelInternal.Tooth.ToothNumberForDisplay;

    /// <summary>
    /// Formats the tooth number into a translated string looked up by key.
    /// </summary>
    public string ToothNumberWithLabel => translation.StringFormat("AbutmentMarkerMatchingProcessor.InfoBoxToothNumberLabel", ToothNumber);

    public string? SupplierLogo
    {
        get
        {
            ImplantConfig? selected = ModelInternal.ProstheticSelectionModel.SelectedImplantConfig;

            // A path is built only when the selected config, its library entry's directory and the
            // supplier icon filename are all present; any missing link yields null instead of a
            // partial path.
            if (selected?.SelectedLibraryEntry?.FullDirectoryName is string supplierFolderName &&
                selected.SelectedSupplierV4IconFilename is string supplierLogoFilename)
            {
                return fileSystem.JoinPaths(supplierFolderName, supplierLogoFilename);
            }
            else
            {
                return null;
            }
        }
    }

    public string? ProstheticFullDisplayName
    {
        get
        {
            return ModelInternal.ProstheticSelectionModel.SelectedImplantConfig
                                ?.DisplayInformationDescriptorForSelectedWithoutKeywordsWithLineBreak;
        }
    }

    /// <summary>
    /// The parts depend on how deep the selection goes: no type gives the library entry's display
    /// text alone, a type without subtype gives the type's text, and type plus subtype gives both
    /// in that order.
    /// </summary>
    public IEnumerable<string>? ProstheticDisplayNameParts
    {
        get
        {
            ImplantConfig? config = ModelInternal.ProstheticSelectionModel.SelectedImplantConfig;

            if (config == null)
            {
                return null;
            }

            if (config.SelectedType == null)
            {
                return new[] { config.SelectedLibraryEntry.DisplayInformation };
            }
            else
            {
                if (config.SelectedSubtype == null)
                {
                    return new[] { config.SelectedType.DisplayInformation };
                }
                else
                {
                    return new[] { config.SelectedType.DisplayInformation, config.SelectedSubtype.DisplayInformation };
                }
            }
        }
    }

    public bool IsProstheticNotInstalled => ModelInternal.IsProstheticNotInstalled;

    public bool IsProstheticOfDifferentVersionThanInstalled => ModelInternal.IsProstheticOfDifferentVersionThanInstalled;

    /// <summary>
    /// Joins the connection parts with newlines, so a connection with a platform size produces two
    /// lines and one without it produces a single line.
    /// </summary>
    public string? ImplantConnectionFullDisplayName
    {
        get
        {
            if (ImplantConnectionDisplayNameParts == null)
            {
                return null;
            }
            else
            {
                return string.Join("\n", ImplantConnectionDisplayNameParts);
            }
        }
    }

    public IEnumerable<string>? ImplantConnectionDisplayNameParts
    {
        get
        {
            ImplantConnectionSelectionModel? connectionSelectionModel = ModelInternal.ImplantConnectionSelectionModel;

            ImplantConnectionModel? connection = connectionSelectionModel?.SelectedConnection;

            if (connection == null)
            {
                return null;
            }

            // The null-forgiving operator holds because a non-null connection could only come from
            // a non-null selection model.
            ImplantConnectionPlatformSizeModel? platform = connectionSelectionModel!.SelectedPlatformSize;

            if (platform == null)
            {
                return new[] { connection.ConnectionDisplayName };
            }
            else
            {
                return new[] { connection.ConnectionDisplayName, platform.PlatformSizeDisplayName };
            }
        }
    }

    /// <summary>
    /// The setter skips equal values so that no Set call, and therefore no change notification,
    /// occurs when nothing changes.
    /// </summary>
    public bool IsProstheticSelectionOngoing
    {
        get => ModelInternal.ProstheticSelectionModel.IsSelectionOngoing;
        set
        {
            if (value == ModelInternal.ProstheticSelectionModel.IsSelectionOngoing)
            {
                return;
            }
            ModelInternal.ProstheticSelectionModel.Set(m => m.IsSelectionOngoing, value);
        }
    }

    public bool IsProstheticPositioned => ModelInternal.IsProstheticPositioned;

    /// <summary>
    /// Unlike the selection flags, this setter always forwards to the model without comparing to
    /// the current value.
    /// </summary>
    public bool IsNotificationForCompletionPending
    {
        get => ModelInternal.IsNotificationForCompletionPending;
        set
        {
            ModelInternal.Set(model => model.IsNotificationForCompletionPending, value);
        }
    }

    public bool IsConnectionSelectionEnabled
    {
        get
        {
            return ModelInternal.ImplantConnectionSelectionModel != null;
        }
    }

    /// <summary>
    /// Reads false and ignores writes while connection selection is disabled, so callers such as
    /// CancelOngoingSelection may set it without checking.
    /// </summary>
    public bool IsConnectionSelectionOngoing
    {
        get
        {
            if (!IsConnectionSelectionEnabled)
            {
                return false;
            }

            return ModelInternal.ImplantConnectionSelectionModel!.IsSelectionOngoing;
        }

        set
        {
            if (!IsConnectionSelectionEnabled)
            {
                return;
            }

            ModelInternal.ImplantConnectionSelectionModel!.Set(m => m.IsSelectionOngoing, value);
        }
    }

    /// <summary>
    /// Each property read creates a new RelayCommand instance.
    /// </summary>
    public ICommand ClearConnectionCommand => new RelayCommand(ClearConnection);

    public ICommand ClearProstheticCommand => new RelayCommand(ClearProsthetic);

    /// <summary>
    /// Can execute only while at least one of the two selections is ongoing.
    /// </summary>
    public ICommand CancelOngoingSelectionsCommand => new RelayCommand(CancelOngoingSelection,
                                                                       _ => IsProstheticSelectionOngoing || IsConnectionSelectionOngoing);

    public ICommand TryToggleFirstApplicableSelectionCommand => new RelayCommand(TryToggleFirstApplicableSelection);

    void ClearConnection(object? obj)
    {
        if (ImplantConnectionSelectionViewModel == null)
        {
            return;
        }

        ImplantConnectionSelectionViewModel.SelectedProductViewModel = null;
    }

    /// <summary>
    /// Clears both the child view model's selected product and the model's SelectedImplantConfig;
    /// the cast gives the generic Set a typed null.
    /// </summary>
    void ClearProsthetic(object? obj)
    {
        this.ProstheticSelectionViewModel.SelectedProductViewModel = null;

        ModelInternal.ProstheticSelectionModel.Set(m => m.SelectedImplantConfig, (DentalData.ImplantConfig?) null);
    }

    void CancelOngoingSelection(object? obj)
    {
        // Connection first, then prosthetic; the connection setter is a no-op when connection
        // selection is disabled.
        IsConnectionSelectionOngoing = false;
        IsProstheticSelectionOngoing = false;
    }

    /// <summary>
    /// Cycles on one input: if nothing is ongoing, prosthetic selection starts; if prosthetic
    /// selection is ongoing, it stops; otherwise an ongoing connection selection stops. This method
    /// never starts connection selection.
    /// </summary>
    void TryToggleFirstApplicableSelection(object? obj)
    {
        if (!IsProstheticSelectionOngoing && !IsConnectionSelectionOngoing)
        {
            IsProstheticSelectionOngoing = true;
            return;
        }

        if (IsProstheticSelectionOngoing)
        {
            IsProstheticSelectionOngoing = false;
            return;
        }

        if (IsConnectionSelectionEnabled)
        {
            if (IsConnectionSelectionOngoing)
            {
                IsConnectionSelectionOngoing = false;
            }
        }
    }

    protected override void OnModelLoaded()
    {
        // Each registration re-raises the model property of the same name, because the matching
        // properties here only pass those values through.
        ModelInternal.RegisterOnPropertyChanged(this, (o, e) => this.RaisePropertyChanged("IsProstheticPositioned"), nameof(IsProstheticPositioned))
            .RegisterOnPropertyChanged(this, (o, e) => this.RaisePropertyChanged("IsProstheticNotInstalled"), nameof(IsProstheticNotInstalled))
            .RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged("IsProstheticOfDifferentVersionThanInstalled"),
                                       nameof(IsProstheticOfDifferentVersionThanInstalled))
            .RegisterOnPropertyChanged(this, (o, e) => this.RaisePropertyChanged("IsNotificationForCompletionPending"), nameof(IsNotificationForCompletionPending));

        // A new SelectedImplantConfig changes every property derived from it, so all four
        // dependents are raised together, including IsProstheticPositioned.
        ModelInternal.ProstheticSelectionModel.RegisterOnPropertyChanged(this, (o, e) =>
                                                                         {
                                                                             RaisePropertyChanged("ProstheticFullDisplayName");
                                                                             RaisePropertyChanged("ProstheticDisplayNameParts");

                                                                             RaisePropertyChanged("SupplierLogo");

                                                                             RaisePropertyChanged("IsProstheticPositioned");
                                                                         }, nameof(ProstheticSelectionModel.SelectedImplantConfig));

        if (IsConnectionSelectionEnabled)
        {
            if (ModelInternal.ImplantConnectionSelectionModel == null)
            {
                throw new ArgumentNullException("ImplantConnectionSelectionModel is null although if ConfigService.AllowConnectionSelection is true");
            }

            // The connection display names are refreshed when supplier, connection or platform
            // size change on the filtering model; IsProstheticPositioned is raised too, since it
            // depends on these choices.
            ModelInternal.ImplantConnectionSelectionModel!.FilteringModel.RegisterOnPropertyChanged(this, (o, e) =>
                                                                                                                          {
                                                                                                                              RaisePropertyChanged("ImplantConnectionFullDisplayName");
                                                                                                                              RaisePropertyChanged("ImplantConnectionDisplayNameParts");

                                                                                                                              RaisePropertyChanged("IsProstheticPositioned");
                                                                                                                          },
                                                                                                                          nameof(FilteringModel.SelectedImplantSupplier),
                                                                                                                          nameof(FilteringModel.SelectedImplantConnection),
                                                                                                                          nameof(FilteringModel.SelectedPlatformSize));

            ModelInternal.ImplantConnectionSelectionModel.RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged("IsConnectionSelectionOngoing")
            , nameof(ImplantConnectionSelectionModel.IsSelectionOngoing));

            // The connection child is loaded only after the subscriptions are in place, and only
            // when connection selection is enabled.
            connectionSelectionViewModel.Load(ModelInternal.ImplantConnectionSelectionModel);
        }

        ModelInternal.ProstheticSelectionModel.RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged("IsProstheticSelectionOngoing")
        , nameof(ProstheticSelectionModel.IsSelectionOngoing));

        // The prosthetic child is loaded last, after all subscriptions on this view model are
        // registered.
        prostheticSelectionViewModel.Load(ModelInternal.ProstheticSelectionModel);
    }

    protected override void OnModelUnloaded(ImplantPartsSelectionForToothModel oldModel)
    {
        // Removes this view model's handlers from the prosthetic selection model and from the
        // connection filtering model, if present, then unloads both children; the connection child
        // is unloaded only when connection selection is enabled.
        ModelInternal.ProstheticSelectionModel.UnRegisterPropertyChanged(this);

        ModelInternal.ImplantConnectionSelectionModel?.FilteringModel.UnRegisterPropertyChanged(this);

        prostheticSelectionViewModel.Unload();
        ImplantConnectionSelectionViewModel?.Unload();
    }
}
}
