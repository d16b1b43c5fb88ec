/*
 * Lets the user assign tooth color render effects to the processor's tooth parts, using a palette
 * of toggle buttons and a per-tooth selection control. PrepareControlAction builds the palette
 * from configured color names and matching render effect files, snapshots each part's color names
 * and display flags, and enables SollaDor rendering. Checking a button, left-clicking a part in
 * the scene, or a part being added or changed applies the selected color to the parts in
 * _teethToBeRendered. The tooth selection control can drop single teeth from that list. Reject
 * restores the snapshots, and Dispose detaches the handlers and clears the shared collections.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using WPFToothSelectionControlv2;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using MouseEventButton = System.Windows.Forms.MouseButtons;

namespace DentalProcessorControls
{
    /// <summary>
    ///     Interaction logic for ToothColorSelectionProcessorControl.xaml
    /// </summary>
    public partial class ToothColorSelectionProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Set only through the Processor property; the cast there throws if another IProcessor
        /// type is assigned.
        /// </summary>
        private ToothColorSelectionProcessor m_processor;
        private static readonly string ToothColorBrushKey = "ToothColorBrush";
        private List<ToggleButton> _colorPalette; // Buttons with color samples 
        /// <summary>
        /// Only ever reset to null in Dispose; the per-tooth backups below hold the values that
        /// Reject restores.
        /// </summary>
        public string _toothColorSelectionBackup;
        /// <summary>
        /// Holds every palette color plus the legend-only entries "Undefined" and "Don't apply". It
        /// also serves as the lookup that decides whether a part's color name is known.
        /// </summary>
        private Dictionary<string, System.Drawing.Color> _colorsList; // Colors by tooth color name
        /// <summary>
        /// Starts as every modifiable part, shrinks when a tooth is marked "Don't apply", and is
        /// rebuilt from _applicableTeethDictionary when a part changes.
        /// </summary>
        private List<ToothPart> _teethToBeRendered; // Parts to be rendered
        /// <summary>
        /// Holds only parts that belong to exactly one tooth; ApplyColorToObject ignores every part
        /// not found here.
        /// </summary>
        private Dictionary<int, ToothPart> _applicableTeethDictionary; // Parts to be rendered indexed by tooth number
        /// <summary>
        /// Render effect names captured in InitializeToothSelectionControl, keyed by tooth number,
        /// so Reject can put them back.
        /// </summary>
        private Dictionary<int, string> _toothColorRenderEffectNameBackup;

        /// <summary>
        /// Stays false while PrepareControlAction programmatically unchecks buttons, so
        /// toggleButton_Unchecked ignores those calls.
        /// </summary>
        private bool m_Initialized;
        private bool SollaDorWasEnabledBefore;
        /// <summary>
        /// Never reset, so a reattached processor reuses the legend added the first time.
        /// </summary>
        private bool _legendAdded;
        /// <summary>
        /// ToothColorSelection values captured alongside the render effect names, restored by
        /// Reject.
        /// </summary>
        private Dictionary<int, string> _toothColorSelectionBackupByTooth;

        public ToothColorSelectionProcessorControl()
        {
            // Set before InitializeComponent so the XAML bindings, such as EnableInvertSelection,
            // resolve against this control.
            DataContext = this;
            InitializeComponent();
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            set { m_processor = (ToothColorSelectionProcessor)value; }
        }

        public bool EnableInvertSelection
        {
            get
            {
                // Inverting needs at least two single-tooth parts. PrepareControlAction raises
                // PropertyChanged for this property once the dictionary is filled.
                if (_applicableTeethDictionary != null && _applicableTeethDictionary.Count > 1)
                {
                    return true;
                }

                return false;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // Tears down the previous setup first: PrepareControlAction adds a new set of buttons
            // to buttonGrid, so the old ones would otherwise stay next to them.
            if (m_Initialized)
            {
                if (m_processor != null && GetScene() != null)
                {
                    RemoveEventHandlers();
                }

                if (_colorPalette != null)
                {
                    foreach (ToggleButton tb in _colorPalette)
                    {
                        buttonGrid.Children.Remove(tb);
                    }
                }

                m_Initialized = false;
            }

            Processor = (ToothColorSelectionProcessor)processor;
            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            // Each later step needs m_processor to be set already, either through the Processor
            // setter or through ReattachExistingProcessor.
            base.PrepareControlAction();

            // This is captured before ActivateSollaDor switches SollaDor on, so Reject can switch
            // it off again only if it was off before.
            SollaDorWasEnabledBefore = RenderEffectProvider.SollaDorEnabled;

            _colorPalette = new List<ToggleButton>();
            _colorsList = new Dictionary<string, System.Drawing.Color>();
            _applicableTeethDictionary = new Dictionary<int, ToothPart>();
            _toothColorRenderEffectNameBackup = new Dictionary<int, string>();
            _toothColorSelectionBackupByTooth = new Dictionary<int, string>();

            //Prepare all parts
            _teethToBeRendered = m_processor.GetAllPartsToModify(true);
            // The flags are saved before visibility and opacity are changed, so
            // RestoreTransparencyAndMouseColliderFlag and RestoreVisibilityFlags in Reject return
            // the original values.
            foreach (ToothPart part in _teethToBeRendered)
            {
                SaveTransparencyAndMouseColliderFlag(part);
                SaveVisibilityFlag(part);

                if (!part.Visible)
                {
                    part.Visible = true;
                }

                // Raises opacity to at least 0.7 and never lowers it. For example, 0.3 becomes 0.7
                // and 1.0 stays 1.0.
                part.Opacity = Math.Max(part.Opacity, 0.7);
            }


            // The palette must exist before InitializeToothSelectionControl runs, because the
            // legend and each tooth's SelectedColor and ColorKey read _colorsList.
            PopulateUniformGridWithRenderButtons();
            AddEventHandlers();
            // Activate SollaDorRendering
            ActivateSollaDor();

            InitializeToothSelectionControl();
            // Setting IsChecked here raises toggleButton_Checked, which applies that color to
            // _teethToBeRendered. Unchecking is ignored here because m_Initialized is still false.
            AutoSelectToggleButtonFromParts(false);

            m_Initialized = true;
            RaisePropertyChanged("EnableInvertSelection");
            UpdateTransparencyAndVisibilityFlag();
        }



        /// <summary>
        /// Resolves which palette name a part currently shows. An explicit render effect name wins;
        /// otherwise the stored selection or predefinition is used, tried as-is and then with
        /// commas and dots removed. For example, "A3.5" becomes "A35" when only "A35" is a palette
        /// key. Returns null for a null part and the raw value when no form matches.
        /// </summary>
        public string GetCurrentToothColorSelectionName(ToothPart tp)
        {
            if (tp == null)
                return null;
            if (!string.IsNullOrEmpty(tp.ToothColorRenderEffectName))
                return tp.ToothColorRenderEffectName;

            string toothColorSelectionOrPredefinition = tp.GetToothColorSelectionOrPredefinition(); 

            if (!string.IsNullOrEmpty(toothColorSelectionOrPredefinition))
            {
                // In DB, the color names  are stored with an '.' (as in A3.5). The color name id renamed in
                // render effect file by exchanging the '.' through '_' (as in A3_5.xsm).
                // Therefore we try to normalize the color name. 
                // So f.ex. if ToothColorSelection =  "SollaDor1.A1.5", then we try "SollaDor1.A15".
                // Purpose: matching the color buttons (the _colorsList dictionary) with the intended ToothColorSelection.
                if (_colorsList != null && !_colorsList.ContainsKey(toothColorSelectionOrPredefinition))
                {
                    // Removes every comma and dot, not only the last one, before the second
                    // lookup.
                    toothColorSelectionOrPredefinition = toothColorSelectionOrPredefinition.Replace(",", "");
                    toothColorSelectionOrPredefinition = toothColorSelectionOrPredefinition.Replace(".", "");

                    if (_colorsList.ContainsKey(toothColorSelectionOrPredefinition))
                             return toothColorSelectionOrPredefinition;
                }
            }

            return tp.GetToothColorSelectionOrPredefinition();  // Return whatever we have
        }

        /// <summary>
        /// Unchecks every palette button, then checks the one that matches the parts. With
        /// onlySelectIfAllHaveSame false, the first button is checked as a fallback when some parts
        /// have no color and either all resolved names match or no part has a selection.
        /// </summary>
        private void AutoSelectToggleButtonFromParts(bool onlySelectIfAllHaveSame)
        {
            if (_colorPalette == null || _colorPalette.Count == 0)
                return;

            foreach (ToggleButton tb in _colorPalette)
            {
                tb.IsChecked = false;
            }

            if (_colorPalette.Count > 0 && _teethToBeRendered.Count > 0)
            {
                bool areDefined = true;
                bool allSame = true;

                // Use first applicable part in list as reference value
                string refValue = GetCurrentToothColorSelectionName(_teethToBeRendered[0]);
                string refToothColorSelection = null;
                string HasSameToothColorSelection = null;

                foreach (ToothPart tp in _teethToBeRendered)
                {
                    // A part counts as undefined only when GetCurrentToothColorSelectionName
                    // returns null; an empty string still counts as defined.
                    areDefined &= GetCurrentToothColorSelectionName(tp) != null;
                    allSame &= GetCurrentToothColorSelectionName(tp) == refValue;
                    refValue = GetCurrentToothColorSelectionName(tp);

                    // Runs separately from the checks above: it compares the raw selection strings
                    // ignoring case and skips parts whose selection is empty.
                    // HasSameToothColorSelection ends non-null only if every non-empty value is
                    // equal.
                    var tcs = tp.GetToothColorSelectionOrPredefinition();
                    if (!string.IsNullOrEmpty(tcs))
                    {
                        if (refToothColorSelection == null)
                        {
                            HasSameToothColorSelection = tcs;
                        }
                        else
                        {
                            if (!string.Equals(HasSameToothColorSelection, tcs, StringComparison.InvariantCultureIgnoreCase))
                            {
                                HasSameToothColorSelection = null;
                            }

                        }

                        refToothColorSelection = tcs;
                    }

                   
                }

                ToggleButton tbToSelect = null;
                if (areDefined && allSame)
                {
                    // Matches button tags against the first part's raw ToothColorSelection, not
                    // the normalized name used for allSame.
                    foreach (ToggleButton tb in _colorPalette)
                    {
                        if (tb.Tag as string == _teethToBeRendered[0].ToothColorSelection)
                        {
                            tbToSelect = tb;
                            break;
                        }
                    }
                }
                // if all teeth have same ToothColorSelection we select that toggle button.
                if (tbToSelect == null && !string.IsNullOrEmpty(HasSameToothColorSelection))
                {
                    foreach (ToggleButton tb in _colorPalette)
                    {
                        if (tb.Tag as string == HasSameToothColorSelection)
                        {
                            tbToSelect = tb;
                            break;
                        }
                    }
                }


                if (!onlySelectIfAllHaveSame)
                {
                    if (tbToSelect == null && !areDefined && allSame)
                    {
                        tbToSelect = _colorPalette[0];
                    }

                    if (tbToSelect == null && !areDefined && refToothColorSelection == null)
                    {
                        tbToSelect = _colorPalette[0];
                    }
                }

                if (tbToSelect != null)
                {
                    tbToSelect.IsChecked = true;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Returns early when there is no processor or scene. Processor is cleared in the
            // finally block, so calling Dispose again does nothing.
            if (Processor == null || GetScene() == null)
                return;

            try
            {
                //The processor has been accepted and the control is closed
                //We can now switch on sollador and be done with it
                RenderEffectProvider.RefreshSollaDor(m_processor.GetJaw(), true);

                RemoveEventHandlers();

                if (_colorPalette != null)
                {
                    _colorPalette.Clear();
                }

                if (_colorsList != null)
                {
                    _colorsList.Clear();
                }

                if (_teethToBeRendered != null)
                {
                    _teethToBeRendered.Clear();
                }

                if (_toothColorRenderEffectNameBackup != null)
                {
                    _toothColorRenderEffectNameBackup.Clear();
                }

                if (_applicableTeethDictionary != null)
                {
                    _applicableTeethDictionary.Clear();
                }

                if (_toothColorSelectionBackup != null)
                {
                    _toothColorSelectionBackup = null;
                }

                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        public override bool Accept()
        {
            // Calls the base Dispose overload directly before base.Accept, and leaves the colors
            // just applied on the parts.
            base.Dispose();
            return base.Accept();
        }

        public override bool Reject()
        {
            // Restores the render effect name and the selection for every tooth captured in
            // InitializeToothSelectionControl. Only the render effect restore raises
            // RaiseToothColorsChanged.
            if (_applicableTeethDictionary != null && _toothColorRenderEffectNameBackup != null )
            {
                foreach (int ToothNumber in _applicableTeethDictionary.Keys)
                {
                    if (_toothColorRenderEffectNameBackup.ContainsKey(ToothNumber))
                    {
                        _applicableTeethDictionary[ToothNumber].ToothColorRenderEffectName = _toothColorRenderEffectNameBackup[ToothNumber];
                        GetJaw()?.RaiseToothColorsChanged(_applicableTeethDictionary[ToothNumber].Tooth);
                    }

                    if (_toothColorSelectionBackupByTooth != null && _toothColorSelectionBackupByTooth.ContainsKey(ToothNumber))
                    {
                        _applicableTeethDictionary[ToothNumber].ToothColorSelection = _toothColorSelectionBackupByTooth[ToothNumber];
                    }
                }
            

            }

            // Uses the flag captured in PrepareControlAction, so a SollaDor setting that was
            // already on before this control opened stays on.
            if (!SollaDorWasEnabledBefore)
            {
                //Restore the option that we removed at the beginning
                RenderEffectProvider.SetSollaDor(GetScene(), GetJaw(), false);
            }

            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();

            // Dispose runs after the restores because it clears the dictionaries they read and
            // sets Processor to null.
            Dispose();
            return base.Reject();
        }




        //Checks the toggle buttons panel for clicked color and applies it to teeth list
        private RetVal ApplySelectedToothColorToObjects(List<ToothPart> objectsToBeRendered)
        {
            // Only parts already added to the viewer get the color. An empty list does nothing,
            // and the result is always RetVal.OK.
            if (objectsToBeRendered.Count > 0)
            {
                foreach (ViewerObject viewerObject in objectsToBeRendered)
                {
                    if (viewerObject.IsAddedToViewer)
                    {
                        ApplySelectedToothColorToObject(viewerObject);
                    }
                }
            }
            return RetVal.OK;
        }

        public ToggleButton SelectedToggleButton
        {
            // Set only in toggleButton_Checked and never cleared when a button is unchecked.
            get { return _SelectedToggleButton; }
        }

        // Checks the toggle buttons panel for clicked color and applies it to one object
        private void ApplySelectedToothColorToObject(ViewerObject vobj)
        {
            // Nothing happens until some palette button has been checked at least once.
            if (SelectedToggleButton == null)
            {
                return;
            }

            // A button whose effect lookup found no file keeps a null Tag, so it passes null and
            // clears the part's color names.
            ApplyColorToObject( vobj, SelectedToggleButton.Tag as string);
        }

        // Applies a ToothColorSelectionName effect to  one object
        private void ApplyColorToObject( ViewerObject vobj, string ColorNameOrNullForDefault)
        {
            var tp = vobj as ToothPart;
            // Only single-tooth parts that are registered in _applicableTeethDictionary change.
            // Any other object is only redrawn.
            if (tp != null && toothSelectionControl != null && _applicableTeethDictionary != null && _applicableTeethDictionary.ContainsValue(tp))
            {
                // Both names get the same value. With null, GetCurrentToothColorSelectionName
                // falls back to the part's predefinition, and a part without one shows Green with
                // the key "Undefined".
                tp.ToothColorRenderEffectName = ColorNameOrNullForDefault;
                tp.ToothColorSelection = ColorNameOrNullForDefault;
                // Recomputes the tooth control's color and key from the value just stored. For
                // example, applying "A2" shows _colorsList["A2"] with the key "A2".
                toothSelectionControl[tp.Tooth.ToothNumber.ToString()].SelectedColor = SelectedColor(
                    _applicableTeethDictionary.ContainsKey(tp.Tooth.ToothNumber)
                        ? _applicableTeethDictionary[tp.Tooth.ToothNumber]
                        : null);
                toothSelectionControl[tp.Tooth.ToothNumber.ToString()].ColorKey = ColorKey(
                    _applicableTeethDictionary.ContainsKey(tp.Tooth.ToothNumber)
                        ? _applicableTeethDictionary[tp.Tooth.ToothNumber]
                        : null);
                RenderEffectProvider.RefreshSollaDor(tp, true);
                GetJaw()?.RaiseToothColorsChanged(tp.Tooth);
            }

            // Redraws even when the object was skipped above.
            vobj.Viewer.EnforceDrawNow();
        }



        // Applies clicked color to all anatomic parts in the nearest jaw found in drawing scene
        private RetVal ApplyColorToAllAnatomicParts()
        {
            // Takes a fresh list from the processor instead of _teethToBeRendered, so teeth marked
            // "Don't apply" are included.
            List<ToothPart> objectsToBeRendered = m_processor.GetAllPartsToModify(true);
            return ApplySelectedToothColorToObjects(objectsToBeRendered);
        }



        private List<string> GetApplicableRenderEffectFileNames()
        {
            // When the setting is empty or does not compile, the regex stays null and the filter
            // below yields no files at all. In that case every configured color button ends up
            // without an effect.
            Regex _ToothSelectionControlRenderEffectRegExp = null;
             
            if (!string.IsNullOrEmpty(ApplicationSettings.ToothSelectionControlRenderEffectRegExp))
            {
                try {
                    _ToothSelectionControlRenderEffectRegExp = new Regex(
                         ApplicationSettings.ToothSelectionControlRenderEffectRegExp,
                         RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
                catch (Exception e) { 
                    MessageBox.Show("Invalid configuration ToothSelectionControlRenderEffectRegExp: " + ApplicationSettings.ToothSelectionControlRenderEffectRegExp + " ." + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                }
            }

            // The pattern is matched against the file name without its extension.
            List<string> tmp = RenderEffectProvider.RenderEffectFileNames.Where(fileName =>  _ToothSelectionControlRenderEffectRegExp!= null && _ToothSelectionControlRenderEffectRegExp.IsMatch(Path.GetFileNameWithoutExtension(fileName))).ToList();

            // Sort to get the same GUI every time
            tmp.Sort();

            // Maps each NameWithColor to its lite file and to its non-lite file. When several
            // files share a key and kind, the last one in sorted order wins.
            var layerToFileName = new Dictionary<string, string>();
            var ultraToFileName = new Dictionary<string, string>();
            var postfix = RenderEffectProvider.litePostfix;

            foreach (var file in tmp)
            {
                var effectInfo = new RenderEffectProvider.RenderEffectFileNameInfo(file);
                if (!string.IsNullOrEmpty(effectInfo.ToothColorName))
                {
                    if (effectInfo.IsLiteEffect)
                    {
                        layerToFileName[effectInfo.NameWithColor] = file;
                    }
                    else
                    {
                        ultraToFileName[effectInfo.NameWithColor] = file;
                    }
                }
            }
            var final = new List<string>();
            // Walks the sorted files again, so each result keeps the sorted position of the file
            // that added it. For a color with both variants, only the pass over the variant that
            // matches SollaDorLite adds an entry. For example, with SollaDorLite on, only the lite
            // file of that color is added.
            foreach (var file in tmp)
            {
                var effectInfo = new RenderEffectProvider.RenderEffectFileNameInfo(file);
                string ultraFile, layerFile;
                bool bu = ultraToFileName.TryGetValue(effectInfo.NameWithColor, out ultraFile);
                bool bl = layerToFileName.TryGetValue(effectInfo.NameWithColor, out layerFile);
                if (bu || bl)
                {
                    // When both variants exist for a color, the SollaDorLite setting keeps exactly
                    // one of them. A color with only one variant keeps that one.
                    if (bu && bl)
                    {
                        if (ApplicationSettings.SollaDorLite)
                        {
                            if (effectInfo.IsLiteEffect)
                                final.Add(layerFile);
                        }
                        else
                        {
                            if (!effectInfo.IsLiteEffect)
                                final.Add(ultraFile);
                        }
                    }
                    else if (bl)
                    {
                        final.Add(layerFile);
                    }
                    else
                    {
                        final.Add(ultraFile);
                    }
                }
            }
            
            return final;
        }
    

        /// <summary>
        /// Builds the palette in two passes. First come configured names, then effect files whose
        /// color no configured name covers, and finally the legend-only entries.
        /// </summary>
        private void PopulateUniformGridWithRenderButtons()
        {
            var tmp = GetApplicableRenderEffectFileNames();

            //First populate with Buttons for the ColorList
            var ColorList = ApplicationSettings.ToothSelectionControlColorList.ToList();
            // The additional list is a single semicolon-separated string, and split leaves empty
            // entries that the whitespace check below skips.
            ColorList.AddRange(ApplicationSettings.ToothSelectionControlColorListAdditional.Split(';'));

            foreach (var colorName in ColorList)
            {
                //Duplicates are possible between ToothSelectionControlColorList and  ToothSelectionControlColorListAdditional
                
                if (!string.IsNullOrWhiteSpace(colorName ) && !_colorsList.ContainsKey(colorName) && !_colorsList.ContainsKey(colorName.ToLowerInvariant()) && !_colorsList.ContainsKey(colorName.ToUpperInvariant()))
                {
                    // Magenta stays the button color when the color configuration has no
                    // "ToothColor." entry for this name.
                    var color = System.Drawing.Color.Magenta;
                    bool bUsesDefaultColor = !ColorParams.TryGetColor("ToothColor." + colorName, ref color);
                    var toggleButton = CustomToggleButton(colorName, color);
                    foreach (var file in tmp)
                    {
                        var effectInfo = new RenderEffectProvider.RenderEffectFileNameInfo(file);
                        // The button gets a Tag, which makes it applicable, only if some filtered
                        // effect file carries this color name, compared ignoring case.
                        if (!string.IsNullOrEmpty(effectInfo.ToothColorName) && string.Equals(effectInfo.ToothColorName, colorName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            toggleButton.Tag = colorName;
                            break;
                        }
                    }
                    if (bUsesDefaultColor)
                    {
                        toggleButton.ToolTip = "Configuration error: Color missing in color config";
                    }

                    if (toggleButton.Tag == null)
                    {
                        // This tooltip replaces the missing-color one when both problems apply.
                        // The name is still added to _colorsList, keeping its configured or
                        // Magenta color for the legend.
                        toggleButton.ToolTip = "Configuration error: no effect found for color";
                        if (toggleButton.Content is Panel panel)
                        {
                            panel.Background = new SolidColorBrush(System.Drawing.Color.Magenta.ToWPFColor());
                        }
                    }
        
                    _colorsList[colorName] = color;
                    _colorPalette.Add(toggleButton);
                    buttonGrid.Children.Add(toggleButton);
                }
            }

            //  Now populate with Buttons for the RenderEffectFileNames that were not added by adding items to the ColorList
            foreach (var file in tmp)
            {
                var fileNameInfo = new RenderEffectProvider.RenderEffectFileNameInfo(file);
                // Adds a button for each effect color that no configured name covers, compared
                // ignoring case. Files without any color parameter get no button.
                if (!string.IsNullOrEmpty(fileNameInfo.ToothColorName) && !_colorsList.Any(x => string.Equals(x.Key,fileNameInfo.ToothColorName , StringComparison.InvariantCultureIgnoreCase)))
                {
                    var settings = RenderEffectSettings.RenderEffectSettings.Load(Path.Combine(ApplicationSettings.RenderEffectsDir, file));
                    if (settings != null && settings.ColorParameters != null && settings.ColorParameters.Count > 0)
                    {
                        // Uses the first color parameter, unless a parameter with the short name
                        // "tooth_color_button" exists.
                        System.Drawing.Color color = settings.ColorParameters[0].TypedValue;
                        var button = settings.ColorParameters.FirstOrDefault(x => x.ShortName == "tooth_color_button");
                        if (button != null)
                        {
                            color = button.TypedValue;
                        }

                        var toggleButton = CustomToggleButton(fileNameInfo.ToothColorName, color);
                        toggleButton.Tag = fileNameInfo.ToothColorName;
                        _colorsList[fileNameInfo.ToothColorName] = color; ;
                        _colorPalette.Add(toggleButton);
                        buttonGrid.Children.Add(toggleButton);
                    }
                }
            }

            // These are legend entries without buttons. Their colors match the fallback in
            // SelectedColor and the exclusion color used in toothSelectionControl_ToothClicked.
            _colorsList["Undefined"]= System.Drawing.Color.Green;
            _colorsList["Don't apply"] = System.Drawing.Color.OrangeRed;

        }

         
        private void InitializeToothSelectionControl()
        {
            toothSelectionControl.HideAllConnectors(true);
            // Adds one legend entry for each _colorsList key, including "Undefined" and "Don't
            // apply", and only on the first preparation.
            if (!_legendAdded)
            {
                foreach (var colorname in _colorsList.Keys)
                {
                    toothSelectionControl.AddLegend(colorname, _colorsList[colorname].ToWPFColor());
                }
                _legendAdded = true;
            }

            foreach (ToothPart tp in m_processor.GetAllPartsToModify(true))
            {
                // Parts spanning several teeth are skipped, so they never appear in the
                // dictionaries and ApplyColorToObject leaves them unchanged. If two parts share a
                // tooth number, the later one overwrites the earlier.
                if (tp.Teeth.Count == 1)
                {
                    ToothControl tc = toothSelectionControl[tp.Teeth[0].ToothNumber.ToString()];
                    tc.SelectedColor = SelectedColor(tp);
                    tc.ColorKey = ColorKey(tp);
                    _applicableTeethDictionary[tp.Teeth[0].ToothNumber] = tp;
                    _toothColorRenderEffectNameBackup[tp.Teeth[0].ToothNumber] = tp.ToothColorRenderEffectName;
                    _toothColorSelectionBackupByTooth[tp.Teeth[0].ToothNumber] = tp.ToothColorSelection;
                }
            }
        }

        private Color SelectedColor(ToothPart tp)
        {
            // Falls back to Green when the resolved name is null or not a palette key. This keeps
            // it consistent with ColorKey returning "Undefined".
            if (tp == null || GetCurrentToothColorSelectionName(tp) == null || _colorsList == null || !_colorsList.ContainsKey(GetCurrentToothColorSelectionName(tp)))
                return Colors.Green;
            return _colorsList[GetCurrentToothColorSelectionName(tp)].ToWPFColor();
        }


        private string ColorKey(ToothPart tp) // From Colorname to key in legend  
        {
            // Uses the same condition as SelectedColor, so the color and the legend key always
            // describe the same state.
            if (tp == null || GetCurrentToothColorSelectionName(tp) == null || _colorsList == null || !_colorsList.ContainsKey(GetCurrentToothColorSelectionName(tp)))
                return "Undefined";
            return GetCurrentToothColorSelectionName(tp);
        }


        /// <summary>
        /// Must be paired with RemoveEventHandlers, which ReattachExistingProcessor and Dispose
        /// call with the same processor and scene.
        /// </summary>
        private void AddEventHandlers()
        {
            GetScene().OnMouseDownObject += viewer_OnMouseDownObject;
            GetScene().OnAddObject += m_Viewer_OnAddObject;
            m_processor.GetJaw().OnToothPartChanged += new ToothPartChangedEventHandler(ToothColorSelectionProcessorControl_OnToothPartChanged);
        }

        private void RemoveEventHandlers()
        {
            GetScene().OnMouseDownObject -= viewer_OnMouseDownObject;
            GetScene().OnAddObject -= m_Viewer_OnAddObject;
            m_processor.GetJaw().OnToothPartChanged -= new ToothPartChangedEventHandler(ToothColorSelectionProcessorControl_OnToothPartChanged);
        }

        private void ActivateSollaDor()
        {
            // Switches the draw modes before enabling SollaDor on the jaw, then refreshes the jaw
            // so the tooth color effects show right away.
            RenderEffectProvider.SetDrawModes(
                RenderEffectDrawMode.SollaDorDrawMode,
                SmileDesignDrawMode.Off);
            RenderEffectProvider.SetSollaDor(GetScene(), m_processor.GetJaw(), true);

            //set tooth color render effect 
            RenderEffectProvider.RefreshSollaDor(m_processor.GetJaw(), true);
             
        }


        private void viewer_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Ignores clicks that do not come from the left button, clicks made while mouse view
            // is active, and clicks made after the processor has been released.
            if (argsMayBeNull == null)
            {
                return;
            }

            if (m_processor == null || GetScene() == null)
            {
                return;
            }

            if (GetScene().IsMouseViewIsActivated)
                return;

            if (argsMayBeNull.Button != MouseEventButton.Left)
            {
                return;
            }

            if (argsMayBeNull.ViewerObject is ToothPart)
            {
                ToothPart tp = argsMayBeNull.ViewerObject as ToothPart;
                // Applies the selected color even to teeth marked "Don't apply" in the tooth
                // selection control, since this check does not consult _teethToBeRendered.
                if (m_processor.GetAllPartsToModify(true).Contains(tp) && (tp.Teeth.Count == 1))
                {
                    ApplySelectedToothColorToObject(tp);
                }
            }
        }

        private void m_Viewer_OnAddObject(ViewerObject obj)
        {
            if (m_processor == null)
            {
                return;
            }
            // A newly added part counts only if the processor lists it as modifiable.
            if (obj is ToothPart tp && m_processor.GetAllPartsToModify(true).Contains(tp))
            {
                ToothPartChanged(tp);
            }
        }


        private void toothSelectionControl_ToothClicked(ToothEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            toothSelectionControl_ToothClicked(e.ToothNumber);
        }
        
        private void toothSelectionControl_ToothClicked(int ToothNumber)
        {
            // Teeth without a single-tooth part are ignored.
            if (!_applicableTeethDictionary.ContainsKey(ToothNumber))
            {
                return;
            }

            // Toggles between the excluded state (OrangeRed, "Don't apply") and the tooth's
            // current color. A tooth showing any other color is left unchanged.
            if (toothSelectionControl[ToothNumber.ToString()].SelectedColor == Colors.OrangeRed)
            {
                toothSelectionControl[ToothNumber.ToString()].SelectedColor = SelectedColor(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null);
                toothSelectionControl[ToothNumber.ToString()].ColorKey = ColorKey(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null);

                // Re-including a tooth adds it back to the list but does not apply the selected
                // color until a button is checked again.
                if (!_teethToBeRendered.Contains(_applicableTeethDictionary[ToothNumber]))
                {
                    _teethToBeRendered.Add(_applicableTeethDictionary[ToothNumber]);
                }
            }
            else
            {
                if (toothSelectionControl[ToothNumber.ToString()].SelectedColor == SelectedColor(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null))
                {
                    toothSelectionControl[ToothNumber.ToString()].SelectedColor = Colors.OrangeRed;
                    toothSelectionControl[ToothNumber.ToString()].ColorKey = "Don't apply";

                    if (_teethToBeRendered.Contains(_applicableTeethDictionary[ToothNumber]))
                    {
                        _teethToBeRendered.Remove(_applicableTeethDictionary[ToothNumber]);
                    }

                    if (_applicableTeethDictionary.ContainsKey(ToothNumber))
                    {
                        // Refreshes SollaDor on the excluded part, leaving its current color names
                        // unchanged.
                        RenderEffectProvider.RefreshSollaDor(_applicableTeethDictionary[ToothNumber],true);
                    }

                }
            }
        }

        private bool toggleButton_CheckedEventRunning;
        private ToggleButton _SelectedToggleButton;

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Set while this handler unchecks the other buttons, so their Unchecked events do not
            // reset the colors.
            toggleButton_CheckedEventRunning = true;
            using (new HourGlassHolder())
            {
                foreach (var button in _colorPalette)
                {
                    // Compares by reference, so only the clicked button becomes the selection and
                    // gets applied. Every other button is unchecked.
                    if (sender == button)
                    {
                        _SelectedToggleButton = button;
                        ApplySelectedToothColorToObjects(_teethToBeRendered);
                    }
                    else
                    {
                        button.IsChecked = false;
                    }
                }
            }
            if (GetScene() != null)
            {
                // Redraws once after all parts are updated, in addition to the per-object redraws
                // in ApplyColorToObject.
                GetScene().EnforceDrawNow();
            }
            toggleButton_CheckedEventRunning = false;
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!toggleButton_CheckedEventRunning && _colorPalette != null && _colorPalette.Count > 0 && m_Initialized)
            {
                // Reacts only when the user unchecks the one checked button, leaving the palette
                // empty.
                bool allUntoggled = !_colorPalette.Any(tb => tb.IsChecked.GetValueOrDefault(false)); // Has the only one button been untoggled?

                using (new HourGlassHolder())
                {
                    if (allUntoggled)
                    {
                        ResetToothColorSelectionToColorFromProjectFile();
                        // Re-checks a button only when all parts agree, so no first-button
                        // fallback happens here.
                        AutoSelectToggleButtonFromParts(true);
                    }
                }

            }

        }

        private void ResetToothColorSelectionToColorFromProjectFile()
        {
            if (m_processor == null)
            {
                return;
            }

            // Passes null to each registered part with a non-empty selection, clearing both names.
            // Parts whose selection is already empty are left unchanged.
            foreach (var tp in m_processor.GetAllPartsToModify(true))
            {
                if (!string.IsNullOrEmpty(tp.ToothColorSelection) && _applicableTeethDictionary.ContainsValue(tp))
                {
                    ApplyColorToObject(tp, null);
                }
            }
        }


        private void ToothColorSelectionProcessorControl_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor == null)
                return;

            // Only events sent by a Tooth are handled. A null part in the event arguments means
            // every part of that tooth is checked.
            Tooth tooth = sender as Tooth;
            if (tooth == null)
                return;

            List<ToothPart> parts;
            if (e.Part != null)
            {
                parts = new List<ToothPart> { e.Part };
            }
            else
            {
                parts = tooth.Parts;
            }

            foreach (var part in parts)
            {
                if (m_processor.GetAllPartsToModify(true).Contains(part))
                {
                    ToothPartChanged( part);
                }
            }
        }

        private void ToothPartChanged(ToothPart tp)
        {
            if (tp == null)
                return;
            // Rebuilding the list from every dictionary value brings back teeth that were marked
            // "Don't apply".
            if (m_processor.GetAllPartsToModify(true).Contains(tp) && (tp.Teeth.Count == 1))
            {
                _applicableTeethDictionary[tp.Teeth[0].ToothNumber] = tp;
                _teethToBeRendered.Clear();
                _teethToBeRendered = _applicableTeethDictionary.Values.ToList();
            }
            // Runs for multi-tooth parts too, but then only the existing list is recolored.
            ApplySelectedToothColorToObjects(_teethToBeRendered);
        }

        private void ButtonInvertSelection_Click(object sender, RoutedEventArgs e)
        {
            if (_applicableTeethDictionary == null)
            {
                return;
            }

            // Toggles each tooth as if it were clicked. The handler changes only
            // _teethToBeRendered and the tooth controls, not the dictionary being enumerated.
            foreach (var i in _applicableTeethDictionary.Keys)
            {
                toothSelectionControl_ToothClicked(i);
            }
        }

        private ToggleButton CustomToggleButton(string name, System.Drawing.Color color)
        {
            var button = new ToggleButton();
            // Every palette button shares these handlers, which tell buttons apart only by
            // reference and by Tag.
            button.Checked += toggleButton_Checked;
            button.Unchecked += toggleButton_Unchecked;
            var label = new Label { Content = name };
            // Binds the label's foreground to the application resource only if that resource
            // exists, so the label keeps its default foreground otherwise.
            if (System.Windows.Application.Current?.TryFindResource(ToothColorBrushKey) != null)
            {
                label.SetResourceReference(Control.ForegroundProperty, ToothColorBrushKey);
            }
            var content = new Grid();
            content.Children.Add(label);
            // The sample color fills the grid behind the label. Buttons without an effect later
            // get Magenta here.
            content.Background = new SolidColorBrush(color.ToWPFColor());
            button.Content = content;
            return button;
        }
    }
}
