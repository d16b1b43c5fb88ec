/*
 * Declares two WPF dependency properties on the control, each holding an UndoRedoType, with
 * registered defaults of Freeform and Anatomic. Each is exposed through a plain CLR wrapper that
 * reads and writes the property system, so a value set through XAML, styles or bindings replaces
 * the default.
 */
using DentalConfig;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.AdjustingOcclusions;
using DentalProcessorControls.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalProcessorControls {
  /// <summary>
  /// Interaction logic for FreeformProcessorControl.xaml
  /// </summary>
  public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest {

    /// <summary>
    /// Using nameof keeps the registered name equal to the wrapper name, which XAML relies on when
    /// it sets the property by name.
    /// </summary>
    public static readonly DependencyProperty UndoRedoControlTypeFreeformProperty = DependencyProperty.Register(nameof(UndoRedoControlTypeFreeform), typeof(UndoRedoType), typeof(FreeformProcessorControl), new PropertyMetadata(UndoRedoType.Freeform));
    public static readonly DependencyProperty UndoRedoControlTypeAnatomicProperty = DependencyProperty.Register(nameof(UndoRedoControlTypeAnatomic), typeof(UndoRedoType), typeof(FreeformProcessorControl), new PropertyMetadata(UndoRedoType.Anatomic));

    public UndoRedoType UndoRedoControlTypeFreeform {
      // Keep these wrappers to bare GetValue and SetValue calls, because WPF bypasses them when
      // setting values from XAML or bindings, so any extra logic here would not run.
      get { return (UndoRedoType)GetValue(UndoRedoControlTypeFreeformProperty); }
      set { SetValue(UndoRedoControlTypeFreeformProperty, value); }
    }

    public UndoRedoType UndoRedoControlTypeAnatomic {
      get { return (UndoRedoType)GetValue(UndoRedoControlTypeAnatomicProperty); }
      set { SetValue(UndoRedoControlTypeAnatomicProperty, value); }
    }
  }
}
