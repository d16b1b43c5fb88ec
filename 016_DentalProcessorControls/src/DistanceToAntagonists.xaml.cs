/*
 * Holds, for a WPF user control, state kept across all instances plus a test description type.
 * Static fields hold checkbox states, per-mode slider bounds and named values. A static table maps
 * each of eight visualization modes to translation keys for the left and right labels of the false
 * color bar. A nested token class describes a self-test run and supplies delegates for getting the
 * control and a jaw.
 */
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataPoint = System.Collections.Generic.List<System.Collections.Generic.List<double>>;
using DentalGUIHelper;
using DentalConfig;

namespace DentalProcessorControls
{
  /// <summary>
  /// Interaction logic for DistanceToAntagonists.xaml
  /// </summary>
  public partial class DistanceToAntagonists : UserControl, IDisposable, INotifyPropertyChanged, ISelfTest
  {
    /// <summary>
    /// These fields are static, so every instance of the control in the process reads and writes
    /// the same values; the nullable ones allow null besides true and false.
    /// </summary>
    public static bool? LastCheckBoxHealthy = null;
    public static bool? LastCheckBoxDistanceToNeighbors = null;
    public static bool LastCheckBoxDistanceToAntagonists = true;
    public static bool? LastCheckBoxDynamic = null;

    /// <summary>
    /// Each mode has its own entry, so bounds set for one mode leave the others unchanged.
    /// </summary>
    public static Dictionary<IDistanceToAntagonistVisualizationMode, double> LastMinSliderValue = new Dictionary<IDistanceToAntagonistVisualizationMode, double>();
    public static Dictionary<IDistanceToAntagonistVisualizationMode, double> LastMaxSliderValue = new Dictionary<IDistanceToAntagonistVisualizationMode, double>();
    public static Dictionary<string, object> LastNamedValue = new Dictionary<string, object>();

    //translatable false color bar labels for the distance details
    private static Dictionary<IDistanceToAntagonistVisualizationMode,
      (string leftLabel, string rightLabel)> _falseColorBarLabelKeywordsLeftRight = new Dictionary<IDistanceToAntagonistVisualizationMode, (string leftLabel, string rightLabel)>()
      {
        { IDistanceToAntagonistVisualizationMode.DistanceToScanData, ( "FalseColorBar.DistanceToScanData.Left", null  ) },
        { IDistanceToAntagonistVisualizationMode.ReducedParts,  (  "FalseColorBar.ReducedParts.Left", null  ) },
        { IDistanceToAntagonistVisualizationMode.SituPreOp, (  "FalseColorBar.SituPreOp.Left", "FalseColorBar.SituPreOp.Right"  ) },
        { IDistanceToAntagonistVisualizationMode.Thicknesses, (  "FalseColorBar.Thicknesses.Left", null  ) },
        { IDistanceToAntagonistVisualizationMode.OrthoToothReductionVisualization, (  "FalseColorBar.OrthoToothReductionVisualization.Left", "FalseColorBar.OrthoToothReductionVisualization.Right"  ) },
        { IDistanceToAntagonistVisualizationMode.AnglesToAxis, (  "FalseColorBar.AnglesToAxis.Left", null  ) },
        { IDistanceToAntagonistVisualizationMode.BarDistanceToAnatomic, (  "FalseColorBar.BarDistanceToAnatomic.Left", null  ) },
        { IDistanceToAntagonistVisualizationMode.DistanceToAbutment, (  "FalseColorBar.DistanceToAbutment.Left", null  ) },
      };

    /// <summary>
    /// Carries a test plan and options that pass through the base token, which gets the id from the
    /// constructor.
    /// </summary>
    public class SelfTestDataTokenDistanceToAntagonists : SelfTestDataToken
    {
      public enum TestPlanEnum : int
      {
        /// <summary>
        /// Each member is its own bit, so plans combine with OR: RenderingQuality |
        /// LayoutCorrectness gives 1 | 4 = 5.
        /// </summary>
        RenderingQuality = 1 << 0,
        TextOverlapping = 1 << 1,
        LayoutCorrectness = 1 << 2,
        DistanceToScanData = 1 << 3,
        BarDistanceToAnatomic = 1 << 4,
        ReducedParts = 1 << 5,
      }

      public SelfTestDataTokenDistanceToAntagonists(int id) : base(id)
      {
      }

      public TestPlanEnum TestPlan { get; set; }
      /// <summary>
      /// Starts false unless it is set.
      /// </summary>
      public bool RenderHiddenSceneWithoutToolWindows { get; set; } = false;

      /// <summary>
      /// Takes a sender and event arguments, like an event handler, and returns the control
      /// instance.
      /// </summary>
      public Func<object, EventArgs, DistanceToAntagonists> ShowDistanceToAntagonistsControl;
      /// <summary>
      /// Returns the jaw to use when it is called.
      /// </summary>
      public Func<Jaw> Jaw;
    }
  }
}
