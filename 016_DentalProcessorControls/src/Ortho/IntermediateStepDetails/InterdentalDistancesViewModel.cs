/*
 * Drives a tooth chart that shows interdental distances as coloured connectors and reports which
 * distance row the user picked. LoadData fills LoadedDistanceData and hides the teeth that the jaw
 * reports as missing. It then enables and colours a connector on the distal tooth of each same-jaw
 * pair, and highlights any tooth whose missing state contradicts the data. A connector click runs
 * two handlers in subscription order. The first unselects the previously clicked connector and
 * remembers the new one. The second finds the matching row and raises SelectionChanged. Dispose
 * detaches both handlers before disposing the chart control.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using WPFToothSelectionControlv2;
using System.Drawing;
using DentalConfig;
using DentalConfig.Utils;
using System.Windows;
using WPFToothSelectionControlv2.ToothSelectionControlExtensionMethods;
using DentalServices;
using DentalConfig.Extensions;
using System.Collections.Generic;
using DentalProcessorControls.Ortho.Utils;
using DentalData;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails;

public class InterdentalDistancesViewModel : NotifyProperty, IDisposable {
    private static readonly Color ConnectorSelectedColor = Color.Red;

    private static readonly Color RegularToothColor = Color.LightGray;

    private static readonly Color InconsistentToothColor = Color.Salmon;

    /// <summary>
    /// Sentinel kept in _selectedConnector while no clicked connector is remembered.
    /// </summary>
    private const int NoConnectorSelected = -1;

    /// <summary>
    /// Called on each LoadData to get the current jaw for the missing-teeth lookup. The jaw is
    /// never cached.
    /// </summary>
    private readonly Func<IJaw> _getJaw;
    
    /// <summary>
    /// Holds one decorator per received distance. Cross-jaw pairs are added before the jaw check,
    /// so they appear here even though they get no connector.
    /// </summary>
    public ObservableCollection<InterdentalDistanceDecoratorForDisplay> LoadedDistanceData { get; } = new();

    public delegate void SelectionChangedEventHandler(object sender, InterdentalDistanceDecoratorForDisplay? selectedElement);

    /// <summary>
    /// Raised with null when a connector is unselected, when its tooth IDs do not parse, or when no
    /// loaded row matches.
    /// </summary>
    public event SelectionChangedEventHandler? SelectionChanged;

    public InterdentalDistancesViewModel(Func<IJaw> getJaw) {
        _getJaw = getJaw;

        ToothSelection = new ToothSelectionControl();

        InitializeToothSelectionControl();
    }


    /// <summary>
    /// Holds the distal tooth number of the last clicked connector, because LoadData puts each
    /// connector on its distal ToothControl.
    /// </summary>
    private int _selectedConnector = NoConnectorSelected;

    /// <summary>
    /// Runs once from the constructor. The legend for inconsistent teeth is not added here;
    /// LoadData adds or removes it depending on the data.
    /// </summary>
    private void InitializeToothSelectionControl() {
        foreach (ToothControl toothControl in ToothSelection.GetToothControls()) {
            toothControl.IsEnabled = false; // so that tooth does not react on mouse over etc.
            toothControl.HighlightColor = RegularToothColor.ToWPFColor();
            toothControl.ConnectorSelectedColor = ConnectorSelectedColor.ToWPFColor();
        }

        ToothSelection.ConnectorsEnabled = true;

        // Each of the two handlers parses the tooth IDs from the event arguments on its own.
        ToothSelection.ConnectorClicked += OnConnectorClicked_DeselectLast;
        ToothSelection.ConnectorClicked += OnConnectorClicked_UpdateDataGrid;

        ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.SelectedElement.LegendItem"], ConnectorSelectedColor.ToWPFColor());
        ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Collision"], InterdentalDistanceDecoratorForDisplay.DistanceTypeColorCollision.ToWPFColor());
        ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Contact"], InterdentalDistanceDecoratorForDisplay.DistanceTypeColorContact.ToWPFColor());
        ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Space"], InterdentalDistanceDecoratorForDisplay.DistanceTypeColorSpace.ToWPFColor());
        ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.DistanceType.Unspecified"], InterdentalDistanceDecoratorForDisplay.DistanceTypeColorUnspecified.ToWPFColor());
        // With this set, all legend entries show even before any data is loaded.
        ToothSelection.ShowUnusedLegends = true;
    }

    public ToothSelectionControl ToothSelection { get; }

    /// <summary>
    /// This is derived from the collection count and is not raised by collection changes, so
    /// LoadData notifies it explicitly.
    /// </summary>
    public bool HasDistanceData => LoadedDistanceData.Count != 0;


    private bool _hasInconsistentTeeth;
    /// <summary>
    /// During a load, LoadData writes the backing field directly and raises the notification once,
    /// at the end.
    /// </summary>
    public bool HasInconsistentTeeth {
        get => _hasInconsistentTeeth;
        set => SetProperty(ref _hasInconsistentTeeth, value);
    }


    private void OnConnectorClicked_UpdateDataGrid(ConnectorEventArgs e) {
        // A click that unselects a connector, or any tooth ID that is not a number, clears the
        // selection for listeners.
        if (!e.NewState || !int.TryParse(e.DistalToothId, out int distalTooth) || !int.TryParse(e.MesialToothId, out int mesialTooth)) {
            SelectionChanged?.Invoke(this, null);
            return;
        }

        // A row matches if its own distal tooth equals the clicked distal tooth, or if it holds
        // exactly the clicked pair in either order. When several rows match, the first in load
        // order wins.
        InterdentalDistanceDecoratorForDisplay? selectedElement = LoadedDistanceData.FirstOrDefault(interdentalDistance => (GetDistalTooth(interdentalDistance.InterdentalDistance.ToothFdi1, interdentalDistance.InterdentalDistance.ToothFdi2) == distalTooth) || ((interdentalDistance.InterdentalDistance.ToothFdi1 == distalTooth && interdentalDistance.InterdentalDistance.ToothFdi2 == mesialTooth) || (interdentalDistance.InterdentalDistance.ToothFdi1 == mesialTooth && interdentalDistance.InterdentalDistance.ToothFdi2 == distalTooth)));
        SelectionChanged?.Invoke(this, selectedElement);
    }

    /// <summary>
    /// Connectors in <see cref="ToothSelection"/> are never supposed to be selected by clicking on them.
    /// The <see cref="SelectionChanged"/> event deals with selecting stuff instead. But since Connectors
    /// in <see cref="WPFToothSelectionControlv2"/> do just that, we need to make sure that every ToothControl
    /// never stays selected.
    /// </summary>
    private void OnConnectorClicked_DeselectLast(ConnectorEventArgs e) {
        // The connector was unselected by this click, so nothing needs to be remembered.
        if (!e.NewState) {
            _selectedConnector = NoConnectorSelected;
            return;
        }

        if (_selectedConnector != NoConnectorSelected) {
            // Unselects the connector clicked before this one. It is looked up through the distal
            // tooth that carries it.
            ToothSelection.Get(_selectedConnector).ConnectorSelected = false;
        }

        // On failure TryParse writes 0, so the sentinel is restored explicitly.
        if (!int.TryParse(e.DistalToothId, out _selectedConnector)) {
            _selectedConnector = NoConnectorSelected;
            ErrorReporting.AddSessionEvent("OrthoInterdentalDistancesUnableToParseArgumentsOnConnectorClicked" +
                                           $"(DistalToothId={e.DistalToothId}, MesialToothId={e.MesialToothId})");
        }
    }

    /// <summary>
    /// The tooth with the higher position in its quadrant is treated as distal. For example,
    /// positions 4 and 5 return the tooth at position 5. Equal positions return the smaller tooth
    /// number.
    /// </summary>
    private static int GetDistalTooth(int tooth1, int tooth2) {
        int positionInQuadrant1 = Tooth.GetPositionInQuadrant(tooth1);
        int positionInQuadrant2 = Tooth.GetPositionInQuadrant(tooth2);

        return positionInQuadrant1 < positionInQuadrant2 ? tooth2
            : positionInQuadrant1 > positionInQuadrant2 ? tooth1
            : Math.Min(tooth1, tooth2);
    }


    public void LoadData(IReadOnlyList<InterdentalDistance>? data) {
        LoadedDistanceData.Clear();

        // The old flag is captured before the reset so that the local function adds or removes the
        // legend item only on a change. This avoids a duplicate or a missing removal.
        bool hadInconsistentTeethBefore = HasInconsistentTeeth;
        void UpdateInconsistentTeethLegendItem() {
            if (_hasInconsistentTeeth && !hadInconsistentTeethBefore) {
                ToothSelection.AddLegend(ConfigBase.Translation["Ortho.InterdentalDistances.InconsistentTeeth.LegendItem"], InconsistentToothColor.ToWPFColor());
            }
            else if (!_hasInconsistentTeeth && hadInconsistentTeethBefore) {
                ToothSelection.RemoveLegend(ConfigBase.Translation["Ortho.InterdentalDistances.InconsistentTeeth.LegendItem"]);
            }
        }

        HasInconsistentTeeth = false;

        // With no data, this returns before the connectors and tooth visibility are touched. Only
        // the legend and HasDistanceData are updated.
        if (data == null || data.Count == 0) {
            UpdateInconsistentTeethLegendItem();
            NotifyPropertyChanged(nameof(HasDistanceData));
            return;
        }
        
        // Connectors from a previous load are hidden, so only the pairs in this data show.
        ToothSelection.HideAllConnectors();

        IReadOnlyList<int> missingTeeth = Helper.GetMissingTeeth(_getJaw());
        foreach (ToothControl toothControl in ToothSelection.GetToothControls()) {
            toothControl.HighlightColor = RegularToothColor.ToWPFColor();
            // int.Parse throws if a control's ToothId is not numeric.
            toothControl.Visibility = missingTeeth.Contains(int.Parse(toothControl.ToothId)) ? Visibility.Hidden : Visibility.Visible;
        }

        // The connectors were rebuilt, so any remembered selection no longer applies.
        _selectedConnector = NoConnectorSelected;
        foreach (InterdentalDistance interdentalDistance in data) {
            InterdentalDistanceDecoratorForDisplay interdentalDistanceDecorator = new(interdentalDistance);
            LoadedDistanceData.Add(interdentalDistanceDecorator);

            int distalTooth = GetDistalTooth(interdentalDistance.ToothFdi1, interdentalDistance.ToothFdi2);
            // The mesial tooth is whichever tooth of the pair was not chosen as distal.
            int mesialTooth = interdentalDistance.ToothFdi1 == distalTooth ? interdentalDistance.ToothFdi2 : interdentalDistance.ToothFdi1;

            // A connector can only join teeth in one jaw. A cross-jaw pair is logged and skipped
            // before the consistency check, so its teeth are never marked.
            if (distalTooth.IsUpperNumber() == mesialTooth.IsUpperNumber()) {
                ToothControl toothControl = ToothSelection.Get(distalTooth);
                toothControl.ConnectorEnabled = true;
                toothControl.ConnectorNotSelectedColor = interdentalDistanceDecorator.DistanceTypeColor.ToWPFColor();
            }
            else {
                ErrorReporting.AddSessionEvent($"OrthoInvalidInterdentalDistanceDataReceived(ToothFdi1={interdentalDistance.ToothFdi1}, ToothFdi2={interdentalDistance.ToothFdi2}, reason=\"teeth in different jaws\")");
                continue;
            }

            CheckForInconsistentTeeth(interdentalDistance, missingTeeth);
        }

        // The flag may be set by any row, so the legend is updated only after the whole loop.
        UpdateInconsistentTeethLegendItem();
        NotifyPropertyChanged(nameof(HasDistanceData));
        NotifyPropertyChanged(nameof(HasInconsistentTeeth));
        return;

        // Both teeth of a pair must be present. If they are not neighbours, every tooth strictly
        // between them must be missing. The walk starts at the tooth with the smaller extended
        // number and steps with TOOTH_NUMBER_NEXT until it reaches the other tooth.
        void CheckForInconsistentTeeth(InterdentalDistance interdentalDistance, IReadOnlyList<int> missingTeeth) {
            CheckForAndHandleInconsistentTooth(interdentalDistance.ToothFdi1, false, "tooth 1 is missing");
            CheckForAndHandleInconsistentTooth(interdentalDistance.ToothFdi2, false, "tooth 2 is missing");

            if (Tooth.TOOTH_NUMBERS_ARE_NEIGHBORS(interdentalDistance.ToothFdi1, interdentalDistance.ToothFdi2)) {
                return;
            }

            // in other cases, teeth must also be missing for this data to make sense
            int distalTooth = Tooth.TOOTH_NUMBER_FROM_EXTENDED(
                Math.Min(
                    Tooth.TOOTH_NUMBER_TO_EXTENDED(interdentalDistance.ToothFdi1),
                    Tooth.TOOTH_NUMBER_TO_EXTENDED(interdentalDistance.ToothFdi2)
                ));
            // As above, the other tooth of the pair is the end point of the walk. The end point
            // itself is not checked again.
            int mesialTooth = interdentalDistance.ToothFdi1 == distalTooth ? interdentalDistance.ToothFdi2 : interdentalDistance.ToothFdi1;
            for (int tooth = Tooth.TOOTH_NUMBER_NEXT(distalTooth); tooth != mesialTooth; tooth = Tooth.TOOTH_NUMBER_NEXT(tooth)) {
                CheckForAndHandleInconsistentTooth(tooth, true, $"tooth {tooth} in between is not missing");
            }
            return;

            void CheckForAndHandleInconsistentTooth(int tooth, bool toothShouldBeMissing, string reasonIfInconsistent) {
                // A tooth is inconsistent when its actual missing state differs from the expected
                // one.
                if (missingTeeth.Contains(tooth) != toothShouldBeMissing) {
                    MarkToothAsInconsistent(tooth);
                    AddSessionEventAboutMissingTooth(reasonIfInconsistent);
                }
            }

            void MarkToothAsInconsistent(int tooth) {
                ToothControl toothControl = ToothSelection.Get(tooth);
                // The tooth is made visible so its highlight shows even if it was hidden earlier
                // as missing.
                toothControl.Visibility = Visibility.Visible;
                toothControl.HighlightColor = InconsistentToothColor.ToWPFColor();
                // This writes the field directly, without SetProperty. LoadData raises
                // HasInconsistentTeeth after the loop.
                _hasInconsistentTeeth = true;
            }

            void AddSessionEventAboutMissingTooth(string reason) {
                ErrorReporting.AddSessionEvent($"OrthoInvalidInterdentalDistanceDataReceived(ToothFdi1={interdentalDistance.ToothFdi1}, " +
                                               $"ToothFdi2={interdentalDistance.ToothFdi2}, reason=\"{reason}\")");
            }
        }
    }
    

    /// <summary>
    /// Both handlers are unsubscribed before the control is disposed.
    /// </summary>
    public void Dispose() {
        if (ToothSelection != null!) {
            ToothSelection.ConnectorClicked -= OnConnectorClicked_DeselectLast;
            ToothSelection.ConnectorClicked -= OnConnectorClicked_UpdateDataGrid;
            ToothSelection.Dispose();
        }
    }
}
