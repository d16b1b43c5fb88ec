/*
 * Two WPF value converters turn a row-name string into localized resources for a tooth reduction
 * plan row. One converter looks up the translated row header, and the other looks up an icon. Any
 * input that is not a string yields DependencyProperty.UnsetValue, so the binding uses its
 * fallback.
 */
using System;
using System.Windows.Data;
using System.Windows;
using DentalConfig;

namespace DentalProcessorControls.Ortho.Converters;

public class ToothReductionPlanRowNameToHeaderConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (value is not string rowName) {
            return DependencyProperty.UnsetValue;
        }

        return ConfigBase.Translation[$"ToothReductionPlan.{rowName}.RowHeader"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotImplementedException();
    }
}

public class ToothReductionPlanRowNameToHeaderIconConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (value is not string rowName) {
            return DependencyProperty.UnsetValue;
        }

        // The lifted comparison is false when either value is null. The resolution-specific key is
        // therefore used only when both values are set and positive. For example, rowName "A" with
        // 64 and 32 gives "ToothReductionPlan.A.RowIcon_64x32".
        if (HorizontalResolution > 0 && VerticalResolution > 0) {
            return ConfigBase.Icon[$"ToothReductionPlan.{rowName}.RowIcon_{HorizontalResolution.Value}x{VerticalResolution.Value}"]; // NOSONAR(S4158), HorizontalResolution and VerticalResolution cannot be null
        }

        // When either resolution is null, zero or negative, the plain icon key is used.
        return ConfigBase.Icon[$"ToothReductionPlan.{rowName}.RowIcon"];
    }

    public int? HorizontalResolution { get; set; }
    public int? VerticalResolution { get; set; }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotImplementedException();
    }
}
