/*
 * Hosts a read-only tooth chart for a jaw segmentation processor and lets clicks on it add,
 * relabel or remove teeth in the processor's jaw. Each tooth's highlight colour and legend entry
 * come from its reconstruction type, and GetToothColor keeps one distinct colour per type for the
 * life of the control. PrepareControlAction saves the vertex colouring flags, paints the whole
 * chart and then prepares the processor. Accept finalizes the processor and Reject does not, but
 * both restore those flags. Radio buttons and the reverse-numbering checkbox pass editing modes
 * and the numbering order straight to the processor.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for JawSegmentationProcessorControl.xaml
    /// </summary>
    public partial class JawSegmentationProcessorControl : IProcessorControl
    {
        private JawSegmentationProcessor m_processor;
        /// <summary>
        /// Maps each reconstruction type to the colour already given to it, so a type keeps the
        /// same colour across every refresh.
        /// </summary>
        private Dictionary<ReconstructionType, Color> m_RecoColors = new Dictionary<ReconstructionType, Color>();
        /// <summary>
        /// Reverse of m_RecoColors, used to check whether a candidate colour is already taken by
        /// another type.
        /// </summary>
        private Dictionary<Color, ReconstructionType> m_RecoColorsUsed = new Dictionary<Color, ReconstructionType>();
        /// <summary>
        /// Fixed seed 0, so the fallback colours come in the same order each time the control is
        /// created.
        /// </summary>
        private System.Random m_RandomGeneratorForColors = new System.Random(0);

        public JawSegmentationProcessorControl()
        {
            InitializeComponent();
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            JawSegmentationProcessor processor = this.Processor as JawSegmentationProcessor;
        }

        public override bool Accept()
        {
            // The processor is finalized before the flags are restored, so the finalize step runs
            // while the flags saved in PrepareControlAction are still changed.
            this.Processor.FinalizeAction();

            RestoreUseVertexColoringFlags();

            return true;
        }

        public override bool Reject()
        {
            // Restores the flags without finalizing, so the processor's pending work is not
            // committed.
            RestoreUseVertexColoringFlags();
            return true;
        }        

        public override void PrepareControlAction()
        {
            // Passing 0 to UpdateLibraryToothControl repaints every tooth on the chart, not just
            // one.
            SaveUseVertexColoringFlags();
            this.UpdateLibraryToothControl(0);
            this.Processor.PrepareAction();
        }

        /// <summary>
        /// Builds the 32 two-digit tooth numbers, quadrants 1 to 4 with positions 1 to 8 each, for
        /// example 11 to 18 and 41 to 48; a new list is made on each get.
        /// </summary>
        private List<int> AllToothNumbers
        {
            get
            {
                List<int> numbers = new List<int>();
                for(int i = 11; i <= 18; i++)
                {
                    numbers.Add(i);
                }

                for (int i = 21; i <= 28; i++)
                {
                    numbers.Add(i);
                }

                for (int i = 31; i <= 38; i++)
                {
                    numbers.Add(i);
                }

                for (int i = 41; i <= 48; i++)
                {
                    numbers.Add(i);
                }

                return numbers;
            }
        }

        /// <summary>
        /// Returns a colour for a type that is neither white nor black and is not used by any other
        /// type, trying the configured colour first and then random opaque colours.
        /// </summary>
        private Color GetToothColor(ReconstructionType type)
        {
            Color color;
            if (m_RecoColors.ContainsKey(type))
            {
                return m_RecoColors[type];               
            }
            else
            {
                // The first candidate is the colour configured under the type's name.
                color = ConfigBase.ColorParams.GetColorWPF(type.ToString());
                for (int i = 0; i < 1000; i++)
                {
                    // Black is the highlight given to cleared teeth, so it is excluded here to
                    // keep typed teeth distinct from them.
                    if (color != Colors.White && color != Colors.Black && !m_RecoColorsUsed.ContainsKey(color))
                    {
                        m_RecoColorsUsed[color] = type;
                        m_RecoColors[type] = color;
                        return color;
                    }
                    else
                    {
                        // Next(255) yields 0 to 254, so each channel stays below 255 and a random
                        // candidate can never equal opaque white.
                        color = Color.FromArgb(255, (byte)m_RandomGeneratorForColors.Next(255), (byte)m_RandomGeneratorForColors.Next(255), (byte)m_RandomGeneratorForColors.Next(255));
                    }
                }
                // Reached only after 1000 rejected candidates; the last one is returned without
                // being recorded in either dictionary.
                return color;
            }
        }

        /// <summary>
        /// A value of 0 repaints every tooth number; any other value repaints only that tooth, as
        /// the click handler does after a single change.
        /// </summary>
        private void UpdateLibraryToothControl(int restrictToThisToothNumber)
        {
            libraryToothControl.SelectionMode = SelectionType.ReadOnly;
            libraryToothControl.DentalNotation = ApplicationSettings.DentalNotation;
            // Removing the handler before adding it keeps exactly one subscription even though
            // this method runs on every refresh.
            libraryToothControl.ToothClicked -= libraryToothControl_ToothClicked;
            libraryToothControl.ToothClicked += libraryToothControl_ToothClicked;

            // The jaw is taken from the first applicable tooth, so the processor must expose at
            // least one applicable tooth here.
            var jaw = Processor.ApplicableTeeth[0].Jaw;

            //clear first            
            foreach (var number in AllToothNumbers)
            {
                if(restrictToThisToothNumber == 0 || number == restrictToThisToothNumber)
                {
                    // The chart indexer takes the tooth number as a string and may return null for
                    // a number it does not show.
                    var toothControl = libraryToothControl[number.ToString()];
                    if (toothControl != null)
                    {
                        toothControl.TooltipText = "";
                        toothControl.HighlightColor = System.Windows.Media.Colors.Black;
                        try
                        {
                            // Removing the label before adding it leaves a single legend entry for
                            // it, carrying the latest colour.
                            libraryToothControl.RemoveLegend(ConfigBase.Translation["UndefinedTooth"]);
                            libraryToothControl.AddLegend(ConfigBase.Translation["UndefinedTooth"], toothControl.HighlightColor);
                        }
                        catch (Exception ex)
                        {
                            DentalConfig.ErrorReporting.HandleException(ex);
                        }
                    }
                }
                
                
            }

            //let the color and description register
            foreach (var tooth in jaw.Teeth)
            {
                try
                {
                    // This second pass paints only teeth that exist in the jaw, so a number
                    // cleared above and absent from the jaw stays black with the undefined label.
                    if(restrictToThisToothNumber == 0 || tooth.ToothNumber == restrictToThisToothNumber)
                    {
                        var control = libraryToothControl[tooth.ToothNumber.ToString()];
                        if (control != null)
                        {
                            control.TooltipText = ConfigBase.Translation[tooth.ReconstructionType.ToString()];
                            // GetToothColor caches per type, so all teeth of one type share a
                            // colour and the legend entry matches every one of them.
                            control.HighlightColor = GetToothColor(tooth.ReconstructionType);
                            try
                            {
                                libraryToothControl.RemoveLegend(ConfigBase.Translation[tooth.ReconstructionType.ToString()]);
                                libraryToothControl.AddLegend(ConfigBase.Translation[tooth.ReconstructionType.ToString()], control.HighlightColor);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                catch(Exception ex)
                {

                }
            }

        }

        /// <summary>
        /// Each click moves a tooth one step through a cycle: absent becomes Tooth, Tooth becomes
        /// UndefinedTooth, and UndefinedTooth is removed from the jaw.
        /// </summary>
        private void libraryToothControl_ToothClicked(ToothEventArgs e)
        {
            var number = e.ToothNumber;
            bool changed = false;

            // A click that yields number 0 is ignored.
            if(number != 0)
            {
                var control = libraryToothControl[number.ToString()];
                if (control != null)
                {
                    var jaw = Processor.ApplicableTeeth[0].Jaw;
                    // The jaw indexer gives null for a tooth number the jaw does not contain,
                    // which is the absent case.
                    var tooth = jaw[number];
                    if (tooth == null)
                    {
                        changed = true;
                        tooth = new Tooth(number);
                        tooth.ReconstructionType = ReconstructionType.Tooth;
                        jaw.AddTooth(tooth);
                    }
                    else if(tooth.ReconstructionType == ReconstructionType.Tooth)
                    {
                        changed = true;
                        tooth.ReconstructionType = ReconstructionType.UndefinedTooth;
                    }
                    else if(tooth.ReconstructionType == ReconstructionType.UndefinedTooth)
                    {
                        changed = true;
                        jaw.RemoveTooth(tooth);
                    }
                }
            }

            // Teeth of any other reconstruction type leave changed false, so neither the chart nor
            // the numbering is refreshed for them.
            if(changed)
            {
                // Only the clicked tooth is repainted before the processor renumbers its teeth.
                this.UpdateLibraryToothControl(number);
                (Processor as JawSegmentationProcessor).UpdateToothNumbers(true);
            }
        }

        #region IProcessorControl
        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                // The cast throws if the assigned processor is not a JawSegmentationProcessor;
                // null passes through.
                m_processor = (JawSegmentationProcessor)value;
            }
        }
        #endregion
        /// <summary>
        /// Handles the Checked event of the RadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonDrawBorder_Checked(object sender, RoutedEventArgs e)
        {
            // The handler does nothing until a processor has been assigned.
            if (m_processor == null)
                return;
            if (radioButtonDrawBorder.IsChecked.Value)
            {
                // Modes go to the processor as plain integers: 0 draw border, 1 erase border, 2
                // join regions, 3 add cusp tip, 4 remove cusp tip.
                m_processor.SetRadioButtonAction(0);
            }
        }

        /// <summary>
        /// Handles the Checked event of the radioButtonEraseBorder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonEraseBorder_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            m_processor.SetRadioButtonAction(1);
        }

        /// <summary>
        /// Handles the Checked event of the radioButtonJoinRegions control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonJoinRegions_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            m_processor.SetRadioButtonAction(2);
        }

        /// <summary>
        /// Handles the Checked event of the radioButtonAddCuspTip control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonAddCuspTip_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            m_processor.SetRadioButtonAction(3);
        }

        /// <summary>
        /// Handles the Checked event of the RadioButtonRemoveCuspTip control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonRemoveCuspTip_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            m_processor.SetRadioButtonAction(4);
        }

        /// <summary>
        /// The reversal flag is set before UpdateToothNumbers is called, so the renumbering uses
        /// the new order.
        /// </summary>
        private void checkBoxReverseToothNumbers_Checked(object sender, RoutedEventArgs e)
        {
            ((JawSegmentationProcessor)Processor).m_ToothNumberReversed = true;
            ((JawSegmentationProcessor)Processor).UpdateToothNumbers(true);
        }

        /// <summary>
        /// Mirrors the Checked handler, clearing the flag before renumbering.
        /// </summary>
        private void checkBoxReverseToothNumbers_Unchecked(object sender, RoutedEventArgs e)
        {
            ((JawSegmentationProcessor)Processor).m_ToothNumberReversed = false;
            ((JawSegmentationProcessor)Processor).UpdateToothNumbers(true);
        }
    }
}
