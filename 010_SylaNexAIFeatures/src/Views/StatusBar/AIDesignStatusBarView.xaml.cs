/*
 * Passes the control's own visibility changes to its data context, if that context implements
 * IVisibleAware. It calls OnShow when the control becomes visible and OnHide when it is hidden;
 * any other data context is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using SylaNex.AIFeatures.ViewModels;

namespace SylaNex.AIFeatures.Views.StatusBar;

public partial class AIDesignStatusBar : UserControl {
    public AIDesignStatusBar() {
        InitializeComponent();
        IsVisibleChanged += AIDesignStatusBar_IsVisibleChanged;
    }

    private void AIDesignStatusBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        if (DataContext is IVisibleAware visibleAware) {
            if ((bool)e.NewValue) {
                visibleAware.OnShow();
            } else {
                visibleAware.OnHide();
            }
        }
    }
}
