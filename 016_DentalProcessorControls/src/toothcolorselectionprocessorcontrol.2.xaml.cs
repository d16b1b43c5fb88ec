/*
 * Drives a panel in which the user assigns tooth colors, each backed by a render effect file, to
 * the single-tooth parts a ToothColorSelectionProcessor exposes. PrepareControlAction does the
 * setup: it builds the palette of toggle buttons from configuration and render effect files, hooks
 * scene and jaw events, switches SollaDor on and fills the tooth selection control, backing up
 * each tooth's color fields. It must run before any handler, because they all read the
 * dictionaries it creates. Checking a button applies its color to every part in
 * _teethToBeRendered, clicking a tooth in the 3D view applies it to that part, and clicking a
 * tooth in the selection control toggles whether that tooth takes part. Accept keeps the colors
 * and disposes; Reject writes the backups back and restores SollaDor, visibility and transparency.
 */
namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalConfig.Utils;
    using DentalData;
    using DentalHelperLib;
    using DentalProcessors;
    using static DentalData.Config;
    using ColorUtil = DentalConfig.Utils.ColorUtil;

    public partial class ToothColorSelectionProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Typed reference to the processor; the Processor setter casts into it, so assigning any
        /// other IProcessor type throws InvalidCastException.
        /// </summary>
        private ToothColorSelectionProcessor m_processor = null;
        /// <summary>
        /// Resource key looked up in the application resources; when it is found, palette labels
        /// take their foreground from it.
        /// </summary>
        private static readonly String ToothColorBrushKey = "ToothColorBrush";
        /// <summary>
        /// Palette buttons in the order they were added to buttonGrid; the first one is the default
        /// that AutoSelectToggleButtonFromParts falls back to.
        /// </summary>
        private List<ToggleButton> _colorPalette;
        public string _toothColorSelectionBackup; // restore from jaw upon cancel
        /// <summary>
        /// Maps every color name shown in the legend to its display color; besides the palette
        /// colors it holds the fixed entries Undefined and Don't apply, which have no button.
        /// </summary>
        private Dictionary<String, Color> _colorsList;
        /// <summary>
        /// Parts that receive the color when a palette button is checked; teeth marked Don't apply
        /// in the tooth selection control are taken out of it.
        /// </summary>
        private List<ToothPart> _teethToBeRendered;
        /// <summary>
        /// Tooth number to the part covering only that tooth; ApplyColorToObject leaves parts that
        /// are not in here unchanged.
        /// </summary>
        private Dictionary<int, ToothPart> _applicableTeethDictionary;
        /// <summary>
        /// Render effect name per tooth as it was when the control was prepared, written back by
        /// Reject.
        /// </summary>
        private Dictionary<int, string> _toothColorRenderEffectNameBackup;
        /// <summary>
        /// True from the end of PrepareControlAction until ReattachExistingProcessor;
        /// toggleButton_Unchecked does nothing while it is false, so unchecking during setup never
        /// resets colors.
        /// </summary>
        private bool m_Initialized;
        /// <summary>
        /// SollaDor state before this control switched it on; Reject switches it off again only
        /// when this is false.
        /// </summary>
        private bool SollaDorWasEnabledBefore;
        /// <summary>
        /// Last button checked; its Tag supplies the color name for clicks in the 3D view.
        /// Unchecking a button does not clear it.
        /// </summary>
        private ToggleButton _SelectedToggleButton;
        /// <summary>
        /// Set once the legend entries are added to toothSelectionControl; nothing resets it, so a
        /// reattach keeps the first legend.
        /// </summary>
        private bool _legendAdded;
        /// <summary>
        /// Tooth color selection per tooth as it was when the control was prepared, written back by
        /// Reject.
        /// </summary>
        private Dictionary<int, string> _toothColorSelectionBackupByTooth;

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                m_processor = (ToothColorSelectionProcessor)value;
            }
        }

        /// <summary>
        /// True only with at least two registered teeth; PrepareControlAction raises
        /// PropertyChanged for it after filling the dictionary, so the XAML binding reads the new
        /// value.
        /// </summary>
        public bool EnableInvertSelection
        {
            get
            {
                return _applicableTeethDictionary != null && _applicableTeethDictionary.Count > 1;
            }
        }

        public ToothColorSelectionProcessorControl()
        {
            this.DataContext = this; // for XAML bindings
            this.InitializeComponent();
        }

        /// <summary>
        /// Tears down a previous preparation before binding the new processor: handlers are
        /// detached only while the old processor and scene exist, and the old palette buttons are
        /// taken out of buttonGrid so PrepareControlAction can add a fresh set.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            if (m_Initialized)
            {
                if (this.m_processor != null && GetScene() != null)
                    RemoveEventHandlers();
                if (_colorPalette != null)
                    foreach (ToggleButton tb in _colorPalette)
                        this.buttonGrid.Children.Remove(tb);
                m_Initialized = false;
            }
            this.Processor = (ToothColorSelectionProcessor)processor;
            this.PrepareControlAction();
        }

        /// <summary>
        /// Order matters here: the palette must fill _colorsList before
        /// InitializeToothSelectionControl reads it for legends and tooth colors. That step must
        /// fill _applicableTeethDictionary before a button is checked, because checking applies the
        /// color only to registered parts. m_Initialized is set last, so the unchecked handler
        /// stays inactive during setup.
        /// </summary>
        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // Captured before ActivateSollaDor switches SollaDor on, so Reject can tell whether to
            // switch it off.
            SollaDorWasEnabledBefore = DentalHelperLib.RenderEffectProvider.SollaDorEnabled;
            _colorPalette = new List<ToggleButton>();
            _colorsList = new Dictionary<String, Color>();
            _applicableTeethDictionary = new Dictionary<int, ToothPart>();
            _toothColorRenderEffectNameBackup = new Dictionary<int, string>();
            _toothColorSelectionBackupByTooth = new Dictionary<int, string>();
            _teethToBeRendered = this.m_processor.GetAllPartsToModify(true);

            foreach (ToothPart tp in _teethToBeRendered)
            {
                // Reject calls the matching restore methods for the flags saved here.
                this.SaveTransparencyAndMouseColliderFlag(tp, false);
                this.SaveVisibilityFlag(tp, false);
                if (!tp.Visible)
                {
                    tp.Visible = true;// there might be ToothAreas and other water objects to be rendered. :-(
                }
                // Raises opacity to at least 0.7: 0.3 becomes 0.7, while 0.9 is kept.
                tp.Opacity = Math.Max(tp.Opacity, 0.7);
            }

            this.PopulateUniformGridWithRenderButtons();
            this.AddEventHandlers();
            this.ActivateSollaDor();
            this.InitializeToothSelectionControl();
            // Passing false allows a fallback to the first button when the parts carry no color at
            // all.
            AutoSelectToggleButtonFromParts(false);

            m_Initialized = true;

            this.RaisePropertyChanged("EnableInvertSelection");
            this.UpdateTransparencyAndVisibilityFlag();
        }

        /// <summary>
        /// Resolves the color name a part currently shows. Its render effect name wins; otherwise
        /// its selection or predefinition is used. If that value is not a key of _colorsList, a
        /// variant with commas and periods removed is tried, so a stored "X.1" finds the key "X1".
        /// When nothing matches, the raw value is returned, which SelectedColor and ColorKey then
        /// treat as Undefined.
        /// </summary>
        public string GetCurrentToothColorSelectionName(ToothPart tp)
        {
            if (tp == null)
                return null;
            if (!string.IsNullOrEmpty(tp.ToothColorRenderEffectName)) // SollaDor is the center one
                return tp.ToothColorRenderEffectName;

            string backgroundColor = tp.ToothColorSelectionOrPredefinition; // may fit
            if (!string.IsNullOrEmpty(backgroundColor) && _colorsList != null)
            {
                if (!_colorsList.ContainsKey(backgroundColor))
                {
                    backgroundColor = backgroundColor.Replace(",", ""); // try to fix things
                    backgroundColor = backgroundColor.Replace(".", ""); // try to fix things
                    if (_colorsList.ContainsKey(backgroundColor))
                        return backgroundColor;
                }
            }
            return tp.ToothColorSelectionOrPredefinition; // fallback
        }

        /// <summary>
        /// Derives the palette button to check from the parts' current colors. Checking a button
        /// fires toggleButton_Checked, which applies that color to _teethToBeRendered, so this both
        /// updates the UI and writes the color back to the parts. With onlySelectIfAllHaveSame true
        /// there is no fallback to the first button, so no button may end up checked.
        /// </summary>
        private void AutoSelectToggleButtonFromParts(bool onlySelectIfAllHaveSame)
        {
            if (_colorPalette == null || _colorPalette.Count == 0)
                return;
            foreach (ToggleButton tb in _colorPalette)
                tb.IsChecked = false; // clear UI selection

            // try to look up tooth selections for single objects now
            bool hasSelections = false;
            bool allSelectionsAreTheSame = false;
            string currentSelection1 = null;
            string selectedColor1 = null;
            // With no parts the block is skipped, and every button stays cleared.
            if (_colorPalette.Count > 0 && _teethToBeRendered.Count > 0)
            {
                hasSelections = true;
                allSelectionsAreTheSame = true;
                currentSelection1 = GetCurrentToothColorSelectionName(_teethToBeRendered[0]);
                string currentSelection2 = null;

                foreach (ToothPart tp in _teethToBeRendered)
                {
                    // hasSelections stays true only if every part resolves to a name.
                    // allSelectionsAreTheSame compares each part with the one before it, so one
                    // differing part clears it: names A, A, B end with false.
                    hasSelections &= (GetCurrentToothColorSelectionName(tp) != null);
                    allSelectionsAreTheSame &= (GetCurrentToothColorSelectionName(tp) == currentSelection1);
                    currentSelection1 = GetCurrentToothColorSelectionName(tp);

                    // selectedColor1 keeps the first non-empty predefinition and becomes null as
                    // soon as a later one differs, ignoring case; once null it stays null.
                    // currentSelection2 holds the last non-empty predefinition.
                    string predefinition = tp.ToothColorSelectionOrPredefinition; // special colors
                    if (!string.IsNullOrEmpty(predefinition))
                    {
                        if (currentSelection2 == null)
                            selectedColor1 = predefinition;
                        else 
                        {
                            if (!string.Equals(selectedColor1, predefinition, StringComparison.InvariantCultureIgnoreCase))
                                selectedColor1 = null; // inequality in backgroundColorName
                        }
                        currentSelection2 = predefinition; // positive selection
                    }
                }

                ToggleButton tbSelected = null;

                if (hasSelections)
                {
                    if (allSelectionsAreTheSame)
                    {
                        foreach (ToggleButton tb in _colorPalette)
                        {
                            // Matches the first part's ToothColorSelection rather than the
                            // resolved name, and compares case-sensitively with the button Name.
                            if (tb.Name == this._teethToBeRendered[0].ToothColorSelection)
                            {
                                tbSelected = tb;
                                break;
                            }
                        }
                    }
                }

                // Used when the parts disagree or no button matched: the predefinition shared by
                // every part that has one.
                if (tbSelected == null && !string.IsNullOrEmpty(selectedColor1))
                {
                    foreach (ToggleButton tb in _colorPalette)
                    {
                        if (tb.Name == selectedColor1)
                        {
                            tbSelected = tb;
                            break;
                        }
                    }
                }

                if (!onlySelectIfAllHaveSame)
                {
                    // Defaults to the first button only when some part has no resolvable name and
                    // either all names agree or no part carries a predefinition.
                    if (tbSelected == null && !hasSelections && allSelectionsAreTheSame)
                        tbSelected = _colorPalette[0]; // default for no selection is the first one
                    if (tbSelected == null && !hasSelections && string.IsNullOrEmpty(currentSelection2))
                        tbSelected = _colorPalette[0]; // default for no selection is the first one
                }

                if (tbSelected != null)
                    tbSelected.IsChecked = true; // this will apply the selected color
            }
        }

        /// <summary>
        /// Returns early when there is no processor or scene, which leaves Processor and the
        /// collections untouched. Otherwise SollaDor is refreshed for the whole jaw once more,
        /// handlers are detached and the collections cleared. The finally block nulls Processor
        /// even if a step throws, so a second call takes the early return.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.Processor == null || GetScene() == null)
                return;
            try
            {
                // one last update: update the jaw node
                DentalHelperLib.RenderEffectProvider.RefreshSollaDor(m_processor.GetJaw(), true);

                // Remove event handlers
                RemoveEventHandlers();

                // Clear lists
                if (_colorPalette != null)
                    _colorPalette.Clear();
                if (_colorsList != null)
                    _colorsList.Clear();
                if (_teethToBeRendered != null)
                    _teethToBeRendered.Clear();
                if (_toothColorRenderEffectNameBackup != null)
                    _toothColorRenderEffectNameBackup.Clear();
                if (_applicableTeethDictionary != null)
                    _applicableTeethDictionary.Clear();
                if (_toothColorSelectionBackup != null)
                    _toothColorSelectionBackup = null;
                base.Dispose(disposing);
            }
            finally
            {
                this.Processor = null; // make sure to trigger the guard from the view model
            }
        }

        /// <summary>
        /// Colors already written to the parts are kept; Accept only releases the control before
        /// the base handling.
        /// </summary>
        public override bool Accept()
        {
            this.Dispose();
            return base.Accept();
        }

        /// <summary>
        /// Undoes the session for each registered tooth: the render effect name and the selection
        /// saved in InitializeToothSelectionControl are written back, and the jaw raises its tooth
        /// color event. SollaDor is then switched off only if it was off before, and the saved
        /// transparency and visibility are restored.
        /// </summary>
        public override bool Reject()
        {
            if (_applicableTeethDictionary != null && _toothColorRenderEffectNameBackup != null)
            {
                foreach (int toothNumber in _applicableTeethDictionary.Keys)
                {
                    if (_toothColorRenderEffectNameBackup.ContainsKey(toothNumber))
                    {
                        // restore toothcolor which might be set to red for correction
                        _applicableTeethDictionary[toothNumber].ToothColorRenderEffectName = _toothColorRenderEffectNameBackup[toothNumber];
                        if (GetJaw() != null)
                            GetJaw().RaiseToothColorsChanged(_applicableTeethDictionary[toothNumber].Tooth);
                    }
                    if (_toothColorSelectionBackupByTooth != null && _toothColorSelectionBackupByTooth.ContainsKey(toothNumber))
                        _applicableTeethDictionary[toothNumber].ToothColorSelection = _toothColorSelectionBackupByTooth[toothNumber]; // make sure to reset to undefined for predefinitions
                }
            }

            // switch off SollaDor only if it was off before we were called
            if (!SollaDorWasEnabledBefore)
                DentalHelperLib.RenderEffectProvider.SetSollaDor(GetScene(), GetJaw(), false);
            base.RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            base.Dispose();

            return base.Reject();
        }

        /// <summary>
        /// Applies the current button's color to each part in the list that is added to the viewer;
        /// other parts are skipped, and the result is OK in every case.
        /// </summary>
        private RetVal ApplySelectedToothColorToObjects(List<ToothPart> objectsToBeRendered)
        {
            if (objectsToBeRendered.Count > 0)
            {
                foreach (ViewerObject vobj in objectsToBeRendered)
                {
                    if (vobj.IsAddedToViewer)
                        ApplySelectedToothColorToObject(vobj);
                }
            }
            return RetVal.OK;
        }

        public ToggleButton SelectedToggleButton
        {
            get { return _SelectedToggleButton; }
        }

        /// <summary>
        /// Does nothing until a button has been checked; a button without a Tag passes null, which
        /// clears the part's color fields.
        /// </summary>
        private void ApplySelectedToothColorToObject(ViewerObject vobj)
        {
            if (this.SelectedToggleButton == null)
                return;
            ApplyColorToObject(vobj, this.SelectedToggleButton.Tag as string);
        }

        /// <summary>
        /// For a registered part, writes the color name, or null for the default, to both color
        /// fields. It then updates that tooth's entry in the selection control from the resolved
        /// name, refreshes SollaDor for the part and raises the jaw's tooth color event.
        /// Unregistered parts are not changed, but the viewer is redrawn in every case.
        /// </summary>
        private void ApplyColorToObject(ViewerObject vobj, String ColorNameOrNullForDefault)
        {
            ToothPart tp = vobj as ToothPart;
            if (tp != null && this.toothSelectionControl != null && _applicableTeethDictionary != null)
            {
                if (_applicableTeethDictionary.ContainsValue(tp))
                {
                    tp.ToothColorRenderEffectName = ColorNameOrNullForDefault;
                    tp.ToothColorSelection = ColorNameOrNullForDefault;
                    this.toothSelectionControl[tp.Tooth.ToothNumber + ""].SelectedColor = SelectedColor(_applicableTeethDictionary.ContainsKey(tp.Tooth.ToothNumber) ? _applicableTeethDictionary[tp.Tooth.ToothNumber] : null);
                    this.toothSelectionControl[tp.Tooth.ToothNumber + ""].ColorKey = ColorKey(_applicableTeethDictionary.ContainsKey(tp.Tooth.ToothNumber) ? _applicableTeethDictionary[tp.Tooth.ToothNumber] : null);
                    DentalHelperLib.RenderEffectProvider.RefreshSollaDor(tp, true);
                    if (GetJaw() != null)
                        GetJaw().RaiseToothColorsChanged(tp.Tooth);
                }
            }
            vobj.Viewer.EnforceDrawNow();
        }

        /// <summary>
        /// Builds a fresh list of all modifiable parts, so teeth excluded from _teethToBeRendered
        /// are colored too.
        /// </summary>
        private RetVal ApplyColorToAllAnatomicParts()
        {
            List<ToothPart> objectsToBeRendered = this.m_processor.GetAllPartsToModify(true);
            return ApplySelectedToothColorToObjects(objectsToBeRendered);
        }

        /// <summary>
        /// Returns one render effect file per colored effect name. File names without extension are
        /// filtered by the configured regular expression; an empty setting, or one that fails to
        /// compile, leaves the expression null, so no file passes. The list is sorted before
        /// grouping, so among files with the same key and lite flag the last in sort order wins.
        /// </summary>
        private List<string> GetApplicableRenderEffectFileNames()
        {
            Regex _ToothSelectionControlRenderEffectRegExp = null;
            if (!string.IsNullOrEmpty(ApplicationSettings.ToothSelectionControlRenderEffectRegExp))
            {
                try
                {
                    _ToothSelectionControlRenderEffectRegExp = new Regex(ApplicationSettings.ToothSelectionControlRenderEffectRegExp, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
                catch (Exception ex)
                {
                    // The error is only shown; the method goes on with no expression.
                    MessageBox.Show("Invalid configuration ToothSelectionControlRenderEffectRegExp: " + ApplicationSettings.ToothSelectionControlRenderEffectRegExp + " ." + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }
            }

            // Get all possible render effect file names based on regexp
            List<string> possibleRenderEffectFileNames = RenderEffectProvider.RenderEffectFileNames
                .Where(fileName => _ToothSelectionControlRenderEffectRegExp != null && _ToothSelectionControlRenderEffectRegExp.IsMatch(Path.GetFileNameWithoutExtension(fileName)))
            .ToList();
            possibleRenderEffectFileNames.Sort();

            Dictionary<string, string> apparatusColorLite = new Dictionary<string, string>();
            Dictionary<string, string> apparatusColor = new Dictionary<string, string>();
            string litePostfix = RenderEffectProvider.litePostfix;

            // Rewritten on demand different apparatus color variants may exist
            foreach (var pref in possibleRenderEffectFileNames)
            {
                // First pass: sorts colored effects into lite and non-lite maps keyed by
                // NameWithColor; files without a tooth color name are skipped.
                var fileNameInfo = new RenderEffectProvider.RenderEffectFileNameInfo(pref);
                if (string.IsNullOrEmpty(fileNameInfo.ToothColorName))
                    continue;
                if (fileNameInfo.IsLiteEffect)
                {
                    apparatusColorLite[fileNameInfo.NameWithColor] = pref; // only fill colored effects here
                }
                else
                {
                    apparatusColor[fileNameInfo.NameWithColor] = pref; // only fill colored effects here
                }
            }

            List<string> applicableRenderEffectFileNames = new List<string>();
            // ApparatusColorLite is only an option then ApparatusColor is set
            foreach (var pref in possibleRenderEffectFileNames)
            {
                // Second pass: when a key has both variants, SollaDorLite chooses one, and it is
                // added only while visiting the file of that variant. With SollaDorLite set, the
                // lite file is added and its non-lite twin adds nothing. A key with a single
                // variant adds that variant.
                var fileNameInfo = new RenderEffectProvider.RenderEffectFileNameInfo(pref);
                string oldstr = null;
                bool containsNonLite = apparatusColor.TryGetValue(fileNameInfo.NameWithColor, out oldstr);
                string liteStr = null;
                bool containsLite = apparatusColorLite.TryGetValue(fileNameInfo.NameWithColor, out liteStr);

                if (containsNonLite || containsLite)
                {
                    if (containsNonLite && containsLite)
                    {
                        if (ApplicationSettings.SollaDorLite)
                        {
                            if (fileNameInfo.IsLiteEffect)
                                applicableRenderEffectFileNames.Add(liteStr);
                        }
                        else
                        {
                            if (!fileNameInfo.IsLiteEffect)
                                applicableRenderEffectFileNames.Add(oldstr);
                        }
                    }
                    else
                    {
                        if (containsLite)
                            applicableRenderEffectFileNames.Add(liteStr);
                        else
                            applicableRenderEffectFileNames.Add(oldstr);
                    }
                }
            }

            return applicableRenderEffectFileNames;
        }
        
        /// <summary>
        /// Builds the palette in two rounds. Configured colors come first, from the main list plus
        /// the semicolon-separated additional list; their display color comes from ColorParams.
        /// Their Tag holds the color name only if an applicable effect carries that color name,
        /// ignoring case. Each applicable effect whose color has no entry yet then gets its own
        /// button. Undefined and Don't apply are added to _colorsList last, so they reach the
        /// legend but get no button.
        /// </summary>
        private void PopulateUniformGridWithRenderButtons()
        {
            // Get all possible render effect file names based on regexp
            List<string> applicableRenderEffectFileNames = GetApplicableRenderEffectFileNames();

            // Get all possible color names based on configuration
            List<string> availableColorNames = ApplicationSettings.ToothSelectionControlColorList.ToList();
            availableColorNames.AddRange(ApplicationSettings.ToothSelectionControlColorListAdditional.Split(';'));

            // Populating ColorList and PredefinedColorList with defined colors and default settings
            foreach (string colorName in availableColorNames)
            {
                // Blank names are skipped, and a name is dropped if the list already holds it as
                // written, in lower case or in upper case.
                if (string.IsNullOrWhiteSpace(colorName))
                    continue;
                if (_colorsList.ContainsKey(colorName) || _colorsList.ContainsKey(colorName.ToLowerInvariant()) || _colorsList.ContainsKey(colorName.ToUpperInvariant()))
                    continue;
                // Magenta stays as the display color when the color config has no entry for the
                // name; the tooltip below reports that.
                Color colorValue = Color.Magenta;
                bool failedGettingColor = !ColorParams.TryGetColor("ToothColor." + colorName, ref colorValue);
                ToggleButton tb = CustomToggleButton(colorName, colorValue);

                foreach (string fileName in applicableRenderEffectFileNames)
                {
                    var fileNameInfo = new RenderEffectProvider.RenderEffectFileNameInfo(fileName);
                    if (!String.IsNullOrEmpty(fileNameInfo.ToothColorName) && String.Equals(fileNameInfo.ToothColorName, colorName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        tb.Tag = colorName; // Tag indicates tthis color is a supported color backed up by a render effect
                        break;
                    }
                }

                if (failedGettingColor)
                    tb.ToolTip = "Configuration error: Color missing in color config";
                // A button without a Tag gets the no-effect tooltip, replacing the missing-color
                // one; checking it later applies null, which resets parts to their default color.
                if (tb.Tag == null)
                {
                    tb.ToolTip = "Configuration error: no effect found for color";
                    Canvas cv = tb.Content as Canvas;
                    if (cv != null)
                        cv.Background = new System.Windows.Media.SolidColorBrush(ColorUtil.ToWPFColor(System.Drawing.Color.Magenta));
                }

                // Stored under the name as written, so the later case-insensitive check against
                // effect color names finds it.
                _colorsList[colorName] = colorValue;

                _colorPalette.Add(tb);
                this.buttonGrid.Children.Add(tb);
            }

            // Populating ColorList with hidden colors
            foreach (string fileName in applicableRenderEffectFileNames)
            {
                // An effect gets a button only if no entry has its color name, compared ignoring
                // case; when nothing matches, FirstOrDefault yields a default pair whose Key is
                // null.
                RenderEffectProvider.RenderEffectFileNameInfo fileNameInfo = new RenderEffectProvider.RenderEffectFileNameInfo(fileName);
                if (!String.IsNullOrEmpty(fileNameInfo.ToothColorName)&& // the file has a name where we can find a color
                    (_colorsList.Where(x => String.Equals(x.Key, fileNameInfo.ToothColorName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Key == null)) // we dont have a color entry yet
                {
                    var settings = DentalConfig.RenderEffectSettings.RenderEffectSettings.Load(Path.Combine(ApplicationSettings.RenderEffectsDir, fileName));
                    if (settings != null && settings.ColorParameters != null && settings.ColorParameters.Count > 0)
                    {
                        // The button color is the effect's tooth_color_button parameter when
                        // present, otherwise its first color parameter; effects without color
                        // parameters get no button.
                        Color colorValue = settings.ColorParameters[0].TypedValue; // default color is the first param
                        var colorValueParam = settings.ColorParameters.Where(x => x.ShortName == "tooth_color_button").FirstOrDefault(); // try to find the UI color instead
                        if (colorValueParam != null)
                            colorValue = colorValueParam.TypedValue;
                        ToggleButton tb = CustomToggleButton(fileNameInfo.ToothColorName, colorValue);

                        tb.Tag = fileNameInfo.ToothColorName; // Tag indicates tthis color is a supported color backed up by a render effect
                        _colorsList[fileNameInfo.ToothColorName] = colorValue;
                        _colorPalette.Add(tb);
                        this.buttonGrid.Children.Add(tb);
                    }
                }
            }

            // Last but not least fill in Columns "Undefined" and "Don't apply" which are reserved for special cases
            _colorsList["Undefined"] = Color.Green;
            // Green and OrangeRed match the fallback in SelectedColor and the Don't apply color
            // set in toothSelectionControl_ToothClicked.
            _colorsList["Don't apply"] = Color.OrangeRed;
        }

        /// <summary>
        /// Adds the legend entries once per control, then registers every part that covers exactly
        /// one tooth. Its tooth in the selection control shows the resolved color and key, and its
        /// current render effect name and selection are saved for Reject. Parts covering several
        /// teeth are not registered, so this control never colors them; if two parts share a tooth,
        /// the later one replaces the earlier.
        /// </summary>
        private void InitializeToothSelectionControl()
        {
            this.toothSelectionControl.HideAllConnectors(true);
            if (!_legendAdded)
            {
                foreach (string colorName in _colorsList.Keys)
                {
                    this.toothSelectionControl.AddLegend(colorName, ColorUtil.ToWPFColor(_colorsList[colorName]));
                }
                _legendAdded = true;
            }
            List<ToothPart> objectsToBeRendered = this.m_processor.GetAllPartsToModify(true);
            foreach (ToothPart tp in objectsToBeRendered)
            {
                if (tp.Teeth.Count == 1)
                {
                    WPFToothSelectionControlv2.ToothControl tc = this.toothSelectionControl[tp.Teeth[0].ToothNumber + ""];
                    tc.SelectedColor = this.SelectedColor(tp);
                    tc.ColorKey = this.ColorKey(tp);
                    _applicableTeethDictionary[tp.Teeth[0].ToothNumber] = tp;
                    _toothColorRenderEffectNameBackup[tp.Teeth[0].ToothNumber] = tp.ToothColorRenderEffectName;
                    _toothColorSelectionBackupByTooth[tp.Teeth[0].ToothNumber] = tp.ToothColorSelection;
                }
            }
        }

        /// <summary>
        /// Display color for a part's resolved name; a null part, or a name missing from
        /// _colorsList, shows Green, the Undefined legend color.
        /// </summary>
        private System.Windows.Media.Color SelectedColor(ToothPart tp)
        {
            if (tp == null || GetCurrentToothColorSelectionName(tp) == null || _colorsList == null || !_colorsList.ContainsKey(GetCurrentToothColorSelectionName(tp)))
                return System.Windows.Media.Colors.Green;
            return ColorUtil.ToWPFColor(_colorsList[GetCurrentToothColorSelectionName(tp)]);
        }

        /// <summary>
        /// Legend key paired with SelectedColor: the resolved name, or Undefined when _colorsList
        /// has no entry for it.
        /// </summary>
        private String ColorKey(ToothPart tp)
        {
            if (tp == null || GetCurrentToothColorSelectionName(tp) == null || _colorsList == null || !_colorsList.ContainsKey(GetCurrentToothColorSelectionName(tp)))
                return "Undefined";
            return GetCurrentToothColorSelectionName(tp);
        }

        // click a tooth in the 3d or ondemand
        private void AddEventHandlers()
        {
            // Hooks clicks in the 3D view, objects added to the scene and part changes on the jaw.
            // RemoveEventHandlers detaches them with new delegates, which works because delegate
            // removal compares target and method.
            GetScene().OnMouseDownObject += new DentalBaseDotNet.OnMouseDownObjectEvent(viewer_OnMouseDownObject);
            GetScene().OnAddObject += new OnAddObjectEvent(m_Viewer_OnAddObject);
            this.m_processor.GetJaw().OnToothPartChanged += new ToothPartChangedEventHandler(ToothColorSelectionProcessorControl_OnToothPartChanged);
        }

        private void RemoveEventHandlers()
        {
            GetScene().OnMouseDownObject -= new DentalBaseDotNet.OnMouseDownObjectEvent(viewer_OnMouseDownObject);
            GetScene().OnAddObject -= new OnAddObjectEvent(m_Viewer_OnAddObject);
            this.m_processor.GetJaw().OnToothPartChanged -= new ToothPartChangedEventHandler(ToothColorSelectionProcessorControl_OnToothPartChanged);
        }

        private void ActivateSollaDor()
        {
            // set draw modes of all anatomic parts to SollaDor
            DentalHelperLib.RenderEffectProvider.SetDrawModes(DentalHelperLib.RenderEffectDrawMode.Assembled, DentalHelperLib.SmileDesignDrawMode.None);

            // Draw modes are set first, so parts render assembled before SollaDor is switched on
            // for the scene and refreshed.
            DentalHelperLib.RenderEffectProvider.SetSollaDor(GetScene(), this.m_processor.GetJaw(), true);
            DentalHelperLib.RenderEffectProvider.RefreshSollaDor(this.m_processor.GetJaw(), true); // make sure everything is up to date
        }

        /// <summary>
        /// Applies the checked color to a clicked part. Only left clicks count, none while the
        /// mouse view mode is active, and only for parts in the processor's list that cover exactly
        /// one tooth.
        /// </summary>
        private void viewer_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null)
                return;
            if (this.m_processor == null || GetScene() == null)
                return;
            if (GetScene().IsMouseViewIsActivated)
                return;

            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (argsMayBeNull.ViewerObject is ToothPart)
            {
                ToothPart tp = (argsMayBeNull.ViewerObject as ToothPart);
                if (this.m_processor.GetAllPartsToModify(true).Contains(tp) &&
                    tp.Teeth.Count == 1)
                {
                    this.ApplySelectedToothColorToObject(tp);
                }
            }
        }

        /// <summary>
        /// In case a new object was added to OnDemand.
        /// </summary>
        /// <param name="obj">The added object.</param>
        private void m_Viewer_OnAddObject(ViewerObject obj)
        {
            // A part added to the scene that the processor modifies is registered and colored
            // through ToothPartChanged.
            if (this.m_processor == null)
                return;
            ToothPart tp = (obj as ToothPart);
            if (tp != null)
            {
                if (this.m_processor.GetAllPartsToModify(true).Contains(tp))
                {
                    this.ToothPartChanged(tp);
                }
            }
        }

        private void toothSelectionControl_ToothClicked(WPFToothSelectionControlv2.ToothEventArgs e)
        {
            if (e == null)
                return;
            toothSelectionControl_ToothClicked(e.ToothNumber);
        }

        /// <summary>
        /// Toggles a registered tooth between included and excluded. A tooth showing OrangeRed gets
        /// its resolved color and key back and rejoins _teethToBeRendered. A tooth showing its
        /// resolved color switches to OrangeRed with the key Don't apply, leaves the list and is
        /// refreshed in SollaDor. A tooth showing any other color is left as it is, and the part's
        /// color fields never change here.
        /// </summary>
        private void toothSelectionControl_ToothClicked(int ToothNumber)
        {
            if (!this._applicableTeethDictionary.ContainsKey(ToothNumber))
                return;

            if (this.toothSelectionControl[ToothNumber + ""].SelectedColor == System.Windows.Media.Colors.OrangeRed)
            {
                this.toothSelectionControl[ToothNumber + ""].SelectedColor = SelectedColor(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null);
                this.toothSelectionControl[ToothNumber + ""].ColorKey = ColorKey(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null);
                if (!(_teethToBeRendered.Contains(_applicableTeethDictionary[ToothNumber])))
                    _teethToBeRendered.Add(_applicableTeethDictionary[ToothNumber]);
            }
            else if (this.toothSelectionControl[ToothNumber + ""].SelectedColor == SelectedColor(_applicableTeethDictionary.ContainsKey(ToothNumber) ? _applicableTeethDictionary[ToothNumber] : null))
            // if color is already applied
            {
                this.toothSelectionControl[ToothNumber + ""].SelectedColor = System.Windows.Media.Colors.OrangeRed;
                this.toothSelectionControl[ToothNumber + ""].ColorKey = "Don't apply";
                if ((_teethToBeRendered.Contains(_applicableTeethDictionary[ToothNumber])))
                    _teethToBeRendered.Remove(_applicableTeethDictionary[ToothNumber]);
                if (_applicableTeethDictionary.ContainsKey(ToothNumber))
                    DentalHelperLib.RenderEffectProvider.RefreshSollaDor(_applicableTeethDictionary[ToothNumber], true);
            }
        }

        /// <summary>
        /// Set while toggleButton_Checked unchecks the other buttons, so toggleButton_Unchecked
        /// ignores those events.
        /// </summary>
        bool toggleButton_CheckedEventRunning;

        /// <summary>
        /// Makes the palette behave like radio buttons: the sender becomes the selected button and
        /// its color is applied to _teethToBeRendered, every other button is unchecked, and the
        /// scene is redrawn afterwards.
        /// </summary>
        private void toggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            toggleButton_CheckedEventRunning = true;
            using (new HourGlassHolder())
            {
                foreach (ToggleButton tb in _colorPalette)
                {
                    if (object.ReferenceEquals(sender, tb))
                    {
                        _SelectedToggleButton = tb;
                        ApplySelectedToothColorToObjects(_teethToBeRendered);
                    }
                    else
                        tb.IsChecked = false;
                }
            }
            if (GetScene() != null)
                GetScene().EnforceDrawNow();
            toggleButton_CheckedEventRunning = false;
        }

        /// <summary>
        /// Acts only when the user unchecks the checked button after setup, leaving none checked.
        /// Registered parts with a selection are then reset to their default color, and a button is
        /// checked again only if the parts point to one color; otherwise none stays checked.
        /// </summary>
        private void toggleButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (toggleButton_CheckedEventRunning) // dont auto select any one whenever a button is clicked
                return;
            if (this._colorPalette != null && this._colorPalette.Count > 0 && this.m_Initialized) {
                bool allUnchecked = !_colorPalette.Any(tb => tb.IsChecked.GetValueOrDefault(false)); // something should be checked from start
                using (new HourGlassHolder())
                {
                    if (allUnchecked)
                    {
                        ResetToothColorSelectionToColorFromProjectFile();
                        AutoSelectToggleButtonFromParts(true); // try to select a color again based on model params
                    }
                }
            }
        }

        /// <summary>
        /// Clears both color fields, through ApplyColorToObject with null, on each registered part
        /// that has a selection.
        /// </summary>
        private void ResetToothColorSelectionToColorFromProjectFile()
        {
            if (this.m_processor == null)
            {
                return;
            }
            foreach (ToothPart vobj in m_processor.GetAllPartsToModify(true))
            {
                if (!string.IsNullOrEmpty(vobj.ToothColorSelection) && this._applicableTeethDictionary.ContainsValue(vobj))
                {
                    ApplyColorToObject(vobj, null);
                }
            }
        }

        /// <summary>
        /// Only events sent by a Tooth are handled; a null Part means every part of that tooth is
        /// checked against the processor's list.
        /// </summary>
        private void ToothColorSelectionProcessorControl_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (this.m_processor == null)
                return;

            DentalData.Tooth tooth = sender as DentalData.Tooth;
            if (tooth == null)
                return;

            List<ToothPart> TPL = (e.Part == null ? tooth.Parts : new List<ToothPart> { e.Part });
            foreach (ToothPart tp in TPL)
            {
                if (this.m_processor.GetAllPartsToModify(true).Contains(tp))
                {
                    this.ToothPartChanged(tp);
                }
            }
        }

        /// <summary>
        /// Re-registers a single-tooth part under its tooth number and rebuilds _teethToBeRendered
        /// from all registered parts, which also brings back teeth marked Don't apply. The selected
        /// color is then applied to the whole list. The backups used by Reject are not changed
        /// here.
        /// </summary>
        private void ToothPartChanged(ToothPart tp)
        {
            if (tp == null)
                return;
            if (this.m_processor.GetAllPartsToModify(true).Contains(tp))
            {
                if (tp.Teeth.Count == 1)
                {
                    _applicableTeethDictionary[tp.Teeth[0].ToothNumber] = tp;
                    _teethToBeRendered.Clear();
                    _teethToBeRendered = _applicableTeethDictionary.Values.ToList();
                }
            }
            ApplySelectedToothColorToObjects(_teethToBeRendered);
        }

        /// <summary>
        /// Toggles every registered tooth, so included teeth become excluded and excluded ones
        /// included; teeth in neither state stay as they are.
        /// </summary>
        private void ButtonInvertSelection_Click(object sender, RoutedEventArgs e)
        {
            if (_applicableTeethDictionary == null)
                return;
            foreach (int toothNumber in _applicableTeethDictionary.Keys)
            {
                this.toothSelectionControl_ToothClicked(toothNumber);
            }
        }

        private ToggleButton CustomToggleButton(string name, System.Drawing.Color color)
        {
            //create and customize toggle button
            ToggleButton toggleButton = new ToggleButton();
            // The button Name is the color name, which AutoSelectToggleButtonFromParts compares
            // with part selections; both state handlers are wired here, so every palette button
            // takes part in the radio behavior.
            toggleButton.Name = name;
            toggleButton.Checked += toggleButton_Checked;
            toggleButton.Unchecked += toggleButton_Unchecked;

            //create and customize label
            Label label = new Label();
            label.Content = name;
            // The label follows the shared brush only if the application defines it; otherwise it
            // keeps its default foreground.
            if (Application.Current != null && Application.Current.TryFindResource(ToothColorBrushKey) != null)
                label.SetResourceReference(Label.ForegroundProperty, ToothColorBrushKey);

            //create grid to hold label and button parts
            Grid grid = new Grid();

            //add button label to the grid
            grid.Children.Add(label);

            // The grid behind the label is filled with the color converted from System.Drawing, so
            // the button face shows the tooth color.
            System.Windows.Media.Color wpfcolor = ColorUtil.ToWPFColor(color);
            grid.Background = new System.Windows.Media.SolidColorBrush(wpfcolor);

            //add grid to the button content
            toggleButton.Content = grid;

            return toggleButton;
        }
    }
}
