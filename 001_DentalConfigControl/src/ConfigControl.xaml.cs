/*
 * Builds and drives a WPF settings editor. SetUp stores a list of Setting objects and lays them
 * out in settingsGrid, one label-and-control row per visible setting, with optional group boxes,
 * expanders and bold header rows. AppendOrReplaceSetting later adds settings at the bottom, or in
 * the row of an existing label, and shifts the lower rows down. Apply hands the list to
 * Setting.ApplySettings, may run the file-association control, then raises SettingsApplied; Cancel
 * calls Setting.CancelEventForSettings before raising SettingsEditCanceled.
 * ConfigureAndShowApplicationRegisterer prepares the file-association part and must run before
 * Apply for that part of Apply to happen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using DentalConfig;
using System.Windows.Input;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using System.Windows.Threading;
using DentalGUIHelper;

namespace DentalConfigControl
{
    /// <summary>
    /// Interaktionslogik für ConfigControl.xaml
    /// </summary>
    public partial class ConfigControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so it starts as null; ConfigureAndShowApplicationRegisterer
        /// sets it to a list holding one Windows 7 style view model, or to an empty list in XP
        /// mode.
        /// </summary>
        public static readonly DependencyProperty AppRegistererListProperty = DependencyProperty.Register("AppRegistererList", typeof(IList<ViewModelBase>), typeof(ConfigControl));
        /// <summary>
        /// Starts as false and is set only by ConfigureAndShowApplicationRegisterer, to true in XP
        /// mode; bApply_Click then runs appRegistererControl.Apply.
        /// </summary>
        public static readonly DependencyProperty ShowXPFileAssociationsManagerProperty = DependencyProperty.Register("ShowXPFileAssociationsManager", typeof(bool), typeof(ConfigControl));
        /// <summary>
        /// Raised by OnSettingsApplied at the end of every Apply click that gets past the null
        /// check, including one where saving threw.
        /// </summary>
        public event SettingsAppliedHandler SettingsApplied;
        public event SettingsEditCanceledHandler SettingsEditCanceled;
        /// <summary>
        /// Backing field for SystemInformationStringToShow. The grid reads it only while it is
        /// being built, so it must be set before SetUp or UpdateGridFromSettings for the system
        /// information button to appear.
        /// </summary>
        public string _SystemInformationStringToShow;

        /// <summary>
        /// standard constructor, creates window controls etc
        /// </summary>
        public ConfigControl()
        {
            // bCancel is created by InitializeComponent, so its caption can only be set after this
            // call.
            InitializeComponent();

            bCancel.Content = ConfigBase.Translation["Cancel"];
        }

        /// <summary>
        /// SetUp replaces the whole list and may set it to null; GenerateUIForSettings creates a
        /// new list when it has to append to a null one.
        /// </summary>
        private List<Setting> _Settings = new List<Setting>();

        /// <summary>
        /// the settings supposed to be edited by this control
        /// </summary>
        public List<Setting> Settings { get { return _Settings; } }

        /// <summary>
        /// Set only by ConfigureAndShowApplicationRegisterer; while it is empty,
        /// AppRegisterSettingsRequired is false and Apply skips the file-association step.
        /// </summary>
        private List<string> _extensions = new List<string>();
        /// <summary>
        /// setting!, the list of extensions for which this app be a handler (for which program associations should be done)
        /// </summary>
        public List<string> Extensions { get { return _extensions; } private set { _extensions = value; } }
        /// <summary>
        /// true if extensions are provided, so settings for the application registerer are required
        /// </summary>
        public bool AppRegisterSettingsRequired { get { return _extensions != null && _extensions.Count > 0; } }

        /// <summary>
        /// property for list of AppRegisterers, where only one will be shwon at a time
        /// </summary>
        public IList<ViewModelBase> AppRegistererList
        {
            get { return (IList<ViewModelBase>)GetValue(AppRegistererListProperty); }
            private set { SetValue(AppRegistererListProperty, value); }
        }

        public bool ShowXPFileAssociationsManager
        {
            get { return (bool)GetValue(ShowXPFileAssociationsManagerProperty); }
            private set { SetValue(ShowXPFileAssociationsManagerProperty, value); }
        }

        /// <summary>
        /// indexer for setting objects
        /// </summary>
        /// <param name="ApplicationSettingsName">name of the ApplicationSetting to be returned as a Setting instance</param>
        /// <returns></returns>
        public Setting this[string ApplicationSettingsName]
        {
            // Linear search by ApplicationSettingName that returns the first match, or null when
            // no setting has that name; settings added through AppendOrReplaceSetting are in the
            // list too.
            get
            {
                foreach (Setting S in _Settings)
                    if (S.ApplicationSettingName == ApplicationSettingsName)
                        return S;
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the grid from _Settings. All children and row definitions are removed, but
        /// column definitions stay, because inner box grids copy their widths. Row 0 holds the
        /// system information button when there is text to show, and the settings start on the row
        /// after it.
        /// </summary>
        public void UpdateGridFromSettings()
        {
            settingsGrid.Children.Clear();
            settingsGrid.Margin = new Thickness(8);
            settingsGrid.RowDefinitions.Clear();
            // With no settings the grid stays empty, without even the system information button.
            if (_Settings == null)
                return;


            if (!String.IsNullOrEmpty(SystemInformationStringToShow))
            {
                Button sysInfoButton = new Button();
                sysInfoButton.Height = 30;
                sysInfoButton.Click += new RoutedEventHandler(systemInformationButton_Click);
                sysInfoButton.Content = ConfigBase.Translation["SystemInformation"];
                sysInfoButton.Margin = new Thickness(0, 0, 0, 4);
                settingsGrid.Children.Add(sysInfoButton);
                Grid.SetColumn(sysInfoButton, 0);
                // RowDefinitions was just cleared, so this places the button in row 0, spanning
                // both columns.
                Grid.SetRow(sysInfoButton, settingsGrid.RowDefinitions.Count);
                Grid.SetColumnSpan(sysInfoButton, 2);
                settingsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            }

            // Starts at the current row count (1 with the button, 0 without) and leaves _Settings
            // unchanged.
            GenerateUIForSettings(_Settings, null, false);
        }

        /// <summary>
        /// Lays out each visible setting; invisible ones take no row. When insertAtRow is given, it
        /// is the outer grid row to start at, and later rows are shifted down.
        /// insertIntoInternalList appends every passed setting, visible or not, to _Settings.
        /// </summary>
        private void GenerateUIForSettings(List<Setting> settings, int? insertAtRow = null, bool insertIntoInternalList = false)
        {
            if (settings == null)
                return;

            // Boxes are looked up by name only within this call, so a later AppendOrReplaceSetting
            // with the same GroupBoxName or ExpanderName builds a new box instead of joining the
            // existing one.
            Dictionary<string, GroupBox> groupBoxes = new Dictionary<string, GroupBox>();
            Dictionary<string, Expander> expanders = new Dictionary<string, Expander>();


            // Without insertAtRow, the next row is the first free one at the bottom of the outer
            // grid.
            int rowInSettingsGrid = insertAtRow.GetValueOrDefault(settingsGrid.RowDefinitions.Count);

            for (int i = 0; i < settings.Count; i++)
            {
                Setting s = settings[i];
                if(insertIntoInternalList)
                {
                    if (_Settings == null)
                        _Settings = new List<Setting>();
                    this._Settings.Add(s);
                }

                if (s.Visible)
                {
                    // A setting marked disabled gets its control disabled here; an enabled setting
                    // leaves the control's current state as it is.
                    if (s.IsEnabled == false)
                        s.WpfControl.IsEnabled = false;
                    Label l = new Label();
                    TextBlock labelTextBlock = new TextBlock();
                    // The Setting kept in the label's Tag is what the right-click handler and
                    // AppendOrReplaceSetting read back.
                    l.Tag = s;

                    //label

                    labelTextBlock.Text = ConfigBase.Translation[s.DisplayName];

                    labelTextBlock.FontWeight = s.SettingFontWeight;
                    l.Content = labelTextBlock;

                    l.VerticalAlignment = s.DescriptionlabelVerticalAlignment;
                    l.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    l.Margin = s.Margin;


                    // workingGrid is the grid that receives the setting's own row: either the
                    // outer grid or the inner grid of a box that already exists.
                    // controlTobeInserted is set only when this setting opens a new box.
                    Grid workingGrid = settingsGrid;
                    HeaderedContentControl controlTobeInserted = null;
                    if (!String.IsNullOrEmpty(s.GroupBoxName))
                    {
                        GroupBox groupBox = null;
                        if (groupBoxes.TryGetValue(s.GroupBoxName, out groupBox) == false)
                        {
                            groupBox = new GroupBox();
                            groupBoxes[s.GroupBoxName] = groupBox;
                            controlTobeInserted = groupBox;
                        }
                        else
                        {
                            // Later settings of the same box go into its inner grid and take no
                            // row in the outer grid.
                            workingGrid = groupBox.Content as Grid;
                        }
                    }
                    if (!String.IsNullOrEmpty(s.ExpanderName))
                    {
                        Expander expander = null;
                        if (expanders.TryGetValue(s.ExpanderName, out expander) == false)
                        {
                            expander = new Expander();
                            expanders[s.ExpanderName] = expander;
                            controlTobeInserted = expander;
                        }
                        else
                        {
                            workingGrid = expander.Content as Grid;
                        }
                    }
                    // Each further setting of a replacement takes a row below the replaced one, so
                    // the rows after it move down by one.
                    if (insertAtRow.HasValue && insertAtRow.Value != rowInSettingsGrid && (ReferenceEquals(workingGrid, settingsGrid) || controlTobeInserted != null))
                        foreach (UIElement child in settingsGrid.Children)
                            if (Grid.GetRow(child) >= rowInSettingsGrid)
                                Grid.SetRow(child, Grid.GetRow(child) + 1);
                    // A new box takes one auto-height row of the outer grid across both columns.
                    // Its inner grid copies the outer column widths, so labels and controls line
                    // up with those outside the box.
                    if (controlTobeInserted != null)
                    {
                        Grid grid = new Grid();
                        foreach(var column in settingsGrid.ColumnDefinitions)
                        {
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = column.Width });
                        }
                        controlTobeInserted.Header = ConfigBase.Translation["Settings.Header" + s.ExpanderName];
                        controlTobeInserted.Content = grid;
                        workingGrid = grid;
                        settingsGrid.Children.Add(controlTobeInserted);
                        Grid.SetColumn(controlTobeInserted, 0);
                        Grid.SetRow(controlTobeInserted, rowInSettingsGrid);
                        Grid.SetColumnSpan(controlTobeInserted, 2);

                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = GridLength.Auto;
                        settingsGrid.RowDefinitions.Add(rowDefinition);
                    }

                    // In the outer grid the row comes from the running counter, which can point
                    // into the middle of the grid during a replacement; inside a box it is simply
                    // the box grid's current row count.
                    int rowInWokingGrid = ReferenceEquals(workingGrid, settingsGrid) ? rowInSettingsGrid : workingGrid.RowDefinitions.Count;
                    // A header takes its own auto row above the setting, so the setting moves one
                    // row down in whichever grid it uses: at outer row 2, the header goes to row 2
                    // and the setting to row 3.
                    if (!string.IsNullOrEmpty(s.SpecialSettingHeader))
                    {
                        var textBlock = new TextBlock();
                        textBlock.Text = ConfigBase.Translation[s.SpecialSettingHeader];
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                        textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        workingGrid.Children.Add(textBlock);
                        Grid.SetColumn(textBlock, 0);
                        Grid.SetRow(textBlock, rowInWokingGrid);
                        Grid.SetColumnSpan(textBlock, 2);
                        
                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = GridLength.Auto;
                        workingGrid.RowDefinitions.Add(rowDefinition);
                        rowInWokingGrid++;
                        if (ReferenceEquals(workingGrid, settingsGrid))
                            rowInSettingsGrid++;
                    }


                    // Toggle buttons and INoLabelSetting controls span both columns. A toggle
                    // button shows the label as its content, while an INoLabelSetting control
                    // shows no label, so in neither case is the label added to the grid on its
                    // own.
                    if(s.WpfControl is System.Windows.Controls.Primitives.ToggleButton || s.WpfControl is INoLabelSetting)
                    {
                        l.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        l.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                        if (s.WpfControl is System.Windows.Controls.Primitives.ToggleButton)
                            ((System.Windows.Controls.Primitives.ToggleButton)s.WpfControl).Content = l;

                        if(s.ToolTipContent != null && s.WpfControl is FrameworkElement)
                            ((FrameworkElement)s.WpfControl).ToolTip = s.ToolTipContent;

                        workingGrid.Children.Add(s.WpfControl);
                        Grid.SetColumn(s.WpfControl, 0);
                        Grid.SetRow(s.WpfControl, rowInWokingGrid);
                        Grid.SetColumnSpan(s.WpfControl, 2);

                    }
                    else
                    {

                        // ADD label + control

                        workingGrid.Children.Add(l);

                        // certain controls have visibility dependencies
                        if (s.VisibilityIsDependendOnCheckedState != null)
                        {
                            // sets the visibility of UI-elements for two settings controls to the same value (they depend to a check box, that form their visibility is mostly collapsed)
                            l.Visibility = s.WpfControl.Visibility;
                            // The label follows the other setting's check box: shown when it is
                            // checked or indeterminate, collapsed when unchecked. Only value
                            // changes of that setting itself are handled, and a control that is
                            // not a CheckBox gets no handler.
                            var dependentSetting = s.VisibilityIsDependendOnCheckedState;
                            {
                                if (dependentSetting.WpfControl is CheckBox)
                                {
                                    CheckBox cb = (CheckBox)dependentSetting.WpfControl;
                                    dependentSetting.OnValueChanged += changedSetting =>
                                    {
                                        if (ReferenceEquals(dependentSetting, changedSetting))
                                            l.Visibility = cb.IsChecked.GetValueOrDefault(true) ? Visibility.Visible : Visibility.Collapsed;
                                    };
                                }

                            }

                        }
                        if (s.VisibilityIsDependentOnSetting != null)
                        {
                            // sets the visibility of UI-elements for two settings controls to the same value (they depend to a check box, that form their visibility is mostly collapsed)
                            l.Visibility = s.WpfControl.Visibility;

                            // Here the label copies the Visibility of its own control each time
                            // that control's IsVisible changes.
                            s.WpfControl.IsVisibleChanged +=
                              (object sender, DependencyPropertyChangedEventArgs e) =>
                              {
                                  l.Visibility = s.WpfControl.Visibility;
                              };

                        }

                        // The label goes in column 0 and the control in column 1 of the same row.
                        Grid.SetColumn(l, 0);
                        Grid.SetRow(l, rowInWokingGrid);

                        if (s.ToolTipContent != null)
                        {
                            l.ToolTip = s.ToolTipContent;
                        }


                        // control
                        workingGrid.Children.Add(s.WpfControl);
                        Grid.SetColumn(s.WpfControl, 1);
                        Grid.SetRow(s.WpfControl, rowInWokingGrid);

                        // The control is centred vertically to line up with its label and gets the
                        // same tool tip.
                        if (s.WpfControl is FrameworkElement)
                        {
                            FrameworkElement fe = s.WpfControl as FrameworkElement;
                            fe.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                            if (s.ToolTipContent != null)
                                fe.ToolTip = s.ToolTipContent;
                        }
                    }

                    // A right-click toggles the setting's mark for removal; see
                    // l_MouseRightButtonDown.
                    l.MouseRightButtonDown += new MouseButtonEventHandler(l_MouseRightButtonDown);
                    // A replacement at its original row reuses that row definition, and every
                    // other row gets a new one; otherwise every replacement would add an empty
                    // Auto row at the bottom.
                    if (!insertAtRow.HasValue || insertAtRow.Value != rowInSettingsGrid || !ReferenceEquals(workingGrid, settingsGrid))
                    {
                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = GridLength.Auto;
                        workingGrid.RowDefinitions.Add(rowDefinition);
                    }

                    // The row counter advances when the setting took a row in the outer grid or
                    // opened a new box; a setting placed inside an existing box leaves it unchanged.
                    // With insertAtRow 3 and a replacement placed in row 3, the next one goes to row 4.
                    if (ReferenceEquals(workingGrid, settingsGrid) || controlTobeInserted != null)
                        rowInSettingsGrid++;
                }
            }

            // VisualTreeConfigurator.Walk runs over the whole outer grid once all rows of this
            // call are in place.
            VisualTreeConfigurator.Walk(settingsGrid);
        }

        /// <summary>
        /// Adds the given settings at the bottom of the outer grid. When replacesSettingName
        /// matches a label there, it removes that label and its control and places the new settings
        /// at that row, shifting the rows below. A null or unmatched name just appends. Either way
        /// the new settings are appended to _Settings, so Apply and Cancel include them; a null or
        /// empty list does nothing.
        /// </summary>
        public void AppendOrReplaceSetting(List<Setting> settings, string replacesSettingName = null)
        {
            if (settings == null || settings.Count == 0)
                return;

            int? rowInSettingsGridToReplace = null;
            UIElement controlTobeReplaced = null;

            if (replacesSettingName != null)
            {
                // Labels carry their Setting in Tag, so the search matches on that. Only direct
                // children of the outer grid are searched, and the first match wins.
                foreach (var control in settingsGrid.Children)
                {
                    var uiElement = control as FrameworkElement;
                    if (uiElement != null)
                    {

                        var setting = uiElement.Tag as Setting;
                        if (setting != null && setting.ApplicationSettingName == replacesSettingName)
                        {
                            rowInSettingsGridToReplace = Grid.GetRow(uiElement);
                            controlTobeReplaced = uiElement;
                            break;
                        }
                    }
                }
            }


            if (controlTobeReplaced != null)
            {
                int index = settingsGrid.Children.IndexOf(controlTobeReplaced);
                if (index >= 0)
                {
                    // The control is added right after its label, so once the label is removed it
                    // sits at the same index. It is removed only when it is in the same row, so
                    // that an element of another row is never taken out.
                    settingsGrid.Children.RemoveAt(index);
                    if (index < settingsGrid.Children.Count && Grid.GetRow(settingsGrid.Children[index]) == rowInSettingsGridToReplace.Value)
                        settingsGrid.Children.RemoveAt(index);
                }
            }

            GenerateUIForSettings(settings, rowInSettingsGridToReplace, true);
        }

        /// <summary>
        /// Shows the system information text in a resizable modal window owned by this control's
        /// window, at least 800 by 600 in size.
        /// </summary>
        void systemInformationButton_Click(object sender, RoutedEventArgs e)
        {
            var sysInfoWin = new LongTextDialog(SystemInformationStringToShow);
            var win = new DentalToolWindowBase(Window.GetWindow(this), sysInfoWin, ConfigBase.Translation["SystemInformation"]);
            win.MinWidth = 800;
            win.MinHeight = 600;
            win.ResizeMode = ResizeMode.CanResizeWithGrip;
            win.ShowDialog();
        }

        /// <summary>
        /// Toggles MarkForRemovalFromUserSettings on the label's Setting and shows the state. A
        /// marked label gets the MaterialDesignSelection brush, or light gray when that resource is
        /// not found; unmarking clears the local background again.
        /// </summary>
        void l_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Label l = sender as Label;
            if (l == null)
                return;
            Setting s = l.Tag as Setting;
            if (!s.MarkForRemovalFromUserSettings)
            {
                l.Background = this.TryFindResource("MaterialDesignSelection") as SolidColorBrush
                    ?? new SolidColorBrush(Colors.LightGray);
                s.MarkForRemovalFromUserSettings = true;
            }
            else
            {
                s.MarkForRemovalFromUserSettings = false;
                l.ClearValue(Label.BackgroundProperty);
            }
        }

        /// <summary>
        /// Call this once to set the list of settings to be edited, and to get the GUI generated for it
        /// </summary>
        /// <param name="settings">the list of settings to be edited with this control</param>
        public void SetUp(List<Setting> settings)
        {
            // The list is stored by reference, not copied, so the caller and this control share
            // it.
            _Settings = settings;

            // Makes the control its own DataContext, so bindings inside it resolve against these
            // properties.
            this.DataContext = this;
            VisualTreeConfigurator.Walk(this);
            UpdateGridFromSettings();

        }

        /// <summary>
        /// Registers the running program as the handler. Example: for a program C:\App\Dent.exe,
        /// the command is "C:\App\Dent.exe" "%1" and the program group is Dent.
        /// </summary>
        public void ConfigureAndShowApplicationRegisterer(List<string> extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");
            if (extensions.Count == 0)
                throw new ArgumentException("extensions");

            // The path is quoted so that spaces in it survive, and %1 is the shell placeholder for
            // the file being opened.
            string executablePath = '\"' + Environment.ProcessPath + "\" \"%1\"";
            string exeFileName = System.IO.Path.GetFileName(Environment.ProcessPath);
            string programGroupName = System.IO.Path.GetFileNameWithoutExtension(exeFileName);

            ConfigureAndShowApplicationRegisterer(extensions, executablePath, programGroupName);
        }
        /// <summary>
        /// Checks each argument for null and for being empty or whitespace (extensions for an empty
        /// list), then hands them to appRegistererControl with its own action panel hidden. On
        /// Windows XP, or when XP mode is forced, that control is shown and the list stays empty;
        /// otherwise the list gets one Windows 7 style file-association view model.
        /// </summary>
        public void ConfigureAndShowApplicationRegisterer(List<string> extensions, string executablePath, string programGroupName)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");
            if (extensions.Count == 0)
                throw new ArgumentException("extensions");

            if (programGroupName == null)
                throw new ArgumentNullException("programGroupName");
            if (String.IsNullOrWhiteSpace(programGroupName))
                throw new ArgumentException("programGroupName");

            if (executablePath == null)
                throw new ArgumentNullException("executablePath");
            if (String.IsNullOrWhiteSpace(executablePath))
                throw new ArgumentException("executablePath");

            // Setting Extensions makes AppRegisterSettingsRequired true, which Apply checks.
            this.Extensions = extensions;

            appRegistererControl.ProgramGroupName = programGroupName;
            appRegistererControl.ExecutablePath = executablePath;
            appRegistererControl.Extensions = extensions;
            appRegistererControl.IsActionsPanelVisible = false;
            var lst = new List<ViewModelBase>();
            if (ConfigBase.ApplicationSettings.IsWindowsXPOrEarlier || ConfigBase.ApplicationSettings.ForceWindowsXPFileAssociationMode)
            {
                ShowXPFileAssociationsManager = true;
            }
            else
            {
                lst.Add(new DentalConfig.SolverenDentalApplicationRegisterer.FileAssociationsWin7ViewModel(extensions, programGroupName, executablePath));
            }
            // Assigned in both branches, so in XP mode the list is empty rather than null.
            AppRegistererList = lst;
        }

        protected void OnSettingsApplied()
        {
            if (SettingsApplied != null)
                SettingsApplied(this);
        }

        protected void OnSettingsEditCanceled()
        {
            // Settings run their cancel handling before any listener hears about the cancellation.
            Setting.CancelEventForSettings(_Settings);

            if (SettingsEditCanceled != null)
                SettingsEditCanceled(this);
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // Settings returns _Settings, which SetUp may have set to null.
            if (Settings == null)
                return;

            try
            {
                bool restartRequired = false;
                // ApplySettings reports through restartRequired whether a change only takes effect
                // after a restart. The user is then told in a message owned by this window, in
                // English unless TryTranslate replaces the text.
                Setting.ApplySettings(_Settings, out restartRequired);

                if (restartRequired)
                {
                    string txt = "You have to restart application to apply changes.";
                    ConfigBase.Translation.TryTranslate("RestartToApplyChanges", ref txt);
                    SolverenMessageBox.Show(Window.GetWindow(this), txt);
                }
            }
            catch (Exception exc)
            {
                // A failed save is shown with the full exception text and not rethrown, so the
                // file-association step and SettingsApplied below still run.
                string txt = "An error occured while saving user settings.";
                ConfigBase.Translation.TryTranslate("ErrorSavingUserSettings", ref txt);
                SolverenMessageBox.Show(txt + Environment.NewLine + Environment.NewLine + exc.ToString());
            }

            // Associations are written from here only in XP mode; with the Windows 7 view model
            // this method applies none.
            if (AppRegisterSettingsRequired)
            {
                if (ShowXPFileAssociationsManager)
                    appRegistererControl.Apply(true);
            }
            OnSettingsApplied();
        }

        public string SystemInformationStringToShow
        {
            get
            {
                return _SystemInformationStringToShow;
            }
            set
            {
                this._SystemInformationStringToShow = value;
            }
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            OnSettingsEditCanceled();
        }
    }
}
