/*
 * Builds the fill of the picker's color bar as a LinearGradientBrush and assigns it to
 * ToothColorSelectionPath. The colors are any custom presets read from settings, followed by the
 * fixed tooth or gingiva palette. IsGingivaColorBar picks the palette, the settings source and the
 * offset table, so it has to be set before InitalizeGradiants is called. Stop offsets come from
 * the matching offset table unless there are more colors than offsets, in which case the colors
 * are spaced evenly.
 */
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;
using DentalData.Config;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalConfigControl;

namespace DentalProcessorControls.SmileDesign.Views;

/// <summary>
///     Interaction logic for ToothColorBarPickerImage.xaml
/// </summary>
public partial class ToothColorBarPickerImage : UserControl
{
    /// <summary>
    /// Tooth stop offsets, rising from 0 to 1; there are 22 of them, one per entry in
    /// _toothColorCodes, so the plain tooth palette fills the table exactly.
    /// </summary>
    public static double[] _toothGradients =
    [
        0.0,
        0.01,
        0.02,
        0.03,
        0.04,
        0.05,
        0.06,
        0.07,
        0.08,
        0.09,
        0.1,
        0.11,
        0.2,
        0.24,
        0.32,
        0.41,
        0.49,
        0.6,
        0.73,
        0.82,
        0.9,
        1.0
    ];

    /// <summary>
    /// Tooth palette in hex, parsed by ColorConverter and appended after any custom preset colors.
    /// </summary>
    public static string[] _toothColorCodes =
    [
        "#7E6E4C",
        "#B6AD7D",
        "#C0AF74",
        "#CBC684",
        "#E3D490",
        "#EDDDA4",
        "#F2D6BB",
        "#F5D8A2",
        "#ECD190",
        "#CEAB69",
        "#B79662",
        "#986532",
        "#a46b32",
        "#ba7938",
        "#cf9357",
        "#dbb89b",
        "#fcfbfa",
        "#fff1ca",
        "#f0dcc5",
        "#fbfbfc",
        "#d9dee6",
        "#dfcfc9"
    ];

    #region Build Gingiva Color Bar Gradients

    /// <summary>
    /// Gingiva palette of 11 colors, appended after any custom preset colors.
    /// </summary>
    public static string[] _gingivaColorCodes =
    [
        "#fba8a9", "#ff5b6f", "#de716f", "#d0975e", "#ffafbd", "#ffc9e1", "#fda7b1",
        "#a9a9a9", "#fc5b6e", "#b00c12", "#b20920"
    ];

    /// <summary>
    /// Fourteen gingiva offsets for 11 palette colors, so up to three custom colors still use this
    /// table. With two custom colors there are 13 colors: the custom ones sit at 0 and 0.02, and
    /// the palette starts at 0.05.
    /// </summary>
    public static double[] _gingivaGradients =
    [
        0, 0.02, 0.05, 0.1, 0.15, 0.24, 0.34, 0.43, 0.55, 0.7, 0.8, 0.89, 0.95, 1
    ];
    private bool _isGingivaColorBar;

    public bool IsGingivaColorBar
    {
        get => _isGingivaColorBar;
        set => _isGingivaColorBar = value;
    }

    #endregion

    public ToothColorBarPickerImage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Rebuilds the brush from scratch on every call and caches nothing, so it must be called again
    /// after IsGingivaColorBar changes.
    /// </summary>
    public void InitalizeGradiants()
    {
        var colors = new List<Color>();

        string[] tempCustomArray;
        if (IsGingivaColorBar)
        {
            // Gingiva presets come only from ApplicationSettings, while tooth presets first try
            // the value in the user settings file.
            tempCustomArray = ApplicationSettings.SmileDesign2DGingivaColorBarCustomPresets.Split(';');
        }
        else
        {
            var s = new Setting("SmileDesign2DColorBarCustomPresets");
            // The "as" cast gives null when the stored value is not a string, so the
            // application-wide presets are used instead.
            var userPresets = s.CurrentValueFromUserSettingsFile as string;

            if (userPresets != null && userPresets != null)
            {
                tempCustomArray = userPresets.Split(';');
            }
            else
            {
                tempCustomArray = ApplicationSettings.SmileDesign2DColorBarCustomPresets.Split(';');
            }
        }
        // If any entry fails to parse, every custom color read so far is discarded and an error
        // notification is shown. The built-in palette is still added below.
        try
        {
            if (tempCustomArray.Length > 0)
            {
                // An empty setting splits into a single empty entry, so a blank first entry means
                // no custom colors are read, even if later entries are filled.
                if (!string.IsNullOrWhiteSpace(tempCustomArray[0]))
                {
                    foreach (var s in tempCustomArray)
                    {
                        if (string.IsNullOrWhiteSpace(s))
                        {
                            continue;
                        }
                        // Entries without a '#' are skipped rather than parsed.
                        if (s.Contains('#'))
                        {
                            colors.Add((Color)ColorConverter.ConvertFromString(s));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            colors.Clear();
            SolverenNotification.Show("SmileDesign2DColorBarCustomPresets contains invalid HEX codes",
                "Unable loading custom presets", MessageBoxImage.Error, true);
        }
        if (IsGingivaColorBar)
        {
            foreach (var s in _gingivaColorCodes)
            {
                colors.Add((Color)ColorConverter.ConvertFromString(s));
            }
        }
        else
        {
            foreach (var s in _toothColorCodes)
            {
                colors.Add((Color)ColorConverter.ConvertFromString(s));
            }
        }

        var stopCollection = new GradientStopCollection();
        var gradiants = _isGingivaColorBar ? _gingivaGradients : _toothGradients;

        // With one tooth custom color there are 23 colors for 22 offsets, so stop i sits at i/23.
        // The last stop lands at 22/23, about 0.957, rather than 1.
        if (colors.Count > gradiants.Count())
        {
            var gradientStopOffset = 1.0 / colors.Count;

            for (var i = 0; i < colors.Count; i++)
            {
                var stop = new GradientStop
                {
                    Offset = gradientStopOffset * i,
                    Color = colors[i]
                };
                stopCollection.Add(stop);
            }
        }
        else
        {
            for (var i = 0; i < colors.Count; i++)
            {
                GradientStop stop;
                if (i < gradiants.Count())
                {
                    stop = new GradientStop
                    {
                        Offset = gradiants[i],
                        Color = colors[i]
                    };
                }
                else
                {
                    stop = new GradientStop
                    {
                        Offset = 1,
                        Color = colors[i]
                    };
                }

                stopCollection.Add(stop);
            }
        }

        var brush = new LinearGradientBrush(stopCollection);
        // The start and end points share X and differ by one unit in Y, so the gradient runs only
        // along Y. The transform has no shear terms, so it scales and moves that span without
        // turning it.
        brush.MappingMode = BrushMappingMode.Absolute;
        brush.StartPoint = new Point(-36.431, -248.166);
        brush.EndPoint = new Point(-36.431, -247.166);
        brush.Transform = new MatrixTransform(537,
            0,
            0,
            296,
            19832,
            73457);
        ToothColorSelectionPath.Fill = brush;
    }
}
