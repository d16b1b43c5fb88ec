/*
 * Lets the user pick a bridge split axis by clicking a tooth in a popup tooth chart. Each time
 * DataContext changes, PrepareToothSelection builds one legend colour per reconstruction type and
 * enables only the stump teeth. A click closes the popup and passes the tooth number to the view
 * model's SetAxisFromToothCommand.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalConfig.Utils;
using DentalData;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using WPFToothSelectionControlv2;

namespace DentalProcessors.Views;

public partial class BridgeSplitDirectionSelectionView : UserControl
{
	public BridgeSplitDirectionSelectionView()
	{
		InitializeComponent();
	}

    private void Tsc_ToothClicked(ToothEventArgs e)
	{
		// The popup closes even when DataContext is not the expected view model; in that case
		// nothing else happens.
		tscPopup.IsOpen = false;
		
		var viewModel = DataContext as IBridgeSplitDirectionSelectionViewModel;
		viewModel?.SetAxisFromToothCommand.Execute(e.ToothNumber);
	}

	private void PrepareToothSelection()
	{
		var vm = DataContext as IBridgeSplitDirectionSelectionViewModel;
		// Without a view model or stump teeth, the chart is left as it was.
		if (vm == null || vm.StumpTeeth == null)
			return;

		var colorLegendBunch = new Dictionary<string, System.Windows.Media.Color>();
		foreach (var tooth in vm.StumpTeeth)
		{
			// The first tooth of each reconstruction type sets that legend's colour, and later
			// teeth of the same type are skipped.
			if (!colorLegendBunch.ContainsKey(tooth.ReconstructionTypeString))
			{
				colorLegendBunch.Add(tooth.ReconstructionTypeString, tooth.ReconstructionColor.ToWPFColor());
			}
		}

		tsc.ColorForUnknownKey = (System.Windows.Media.Color)TryFindResource("Gray1");
		tsc.ShowUnusedLegends = false;
		tsc.AddLegendBunch(colorLegendBunch);

		// We cannot show single jaw when both exists
		if (!vm.HasUpperJawTeeth || !vm.HasLowerJawTeeth)
		{
			// This runs only when at most one jaw has teeth; if neither has any, HasUpperJawTeeth
			// is false and LowerOnly is chosen.
			tsc.DisplayMode = vm.HasUpperJawTeeth
				? JawDisplayMode.UpperOnly
				: JawDisplayMode.LowerOnly;
		}
		
		// Every tooth is disabled first and then only the stump teeth are enabled again, so this
		// order decides which teeth stay selectable.
		foreach (int toothNr in ToothSorter.AllToothNumbers)
		{
			var nanoToothControl = tsc[toothNr.ToString()];
			nanoToothControl.IsEnabled = false;
			nanoToothControl.ColorKey = vm.NotSelectableColorKey;
		}
		foreach (var viewModel in vm.StumpTeeth)
		{
			var nanoToothControl = tsc[viewModel.ToothNumberAsString];
			nanoToothControl.IsEnabled = true;
			nanoToothControl.ColorKey = viewModel.ReconstructionTypeString;
			nanoToothControl.TooltipText = viewModel.ReconstructionTypeString;
		}
	}

	private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		PrepareToothSelection();
	}
}
