// Stand-in for the CAD host's DentalGUIHelper.SolverenSearchWindowSetting: the menu look the search popup is opened with.
namespace DentalGUIHelper
{
    public class SolverenSearchWindowSetting
    {
        public bool ColorizeMenuIconFrames { get; set; }
        public bool ColorizeMenuIcons { get; set; }
        public bool RecolorMenuIcons { get; set; }
        public uint MenuIconFrameColorCount { get; set; }
        public bool InvertIconsInMenu { get; set; }
        public double MenuIconFrameWidth { get; set; }
        public double MenuColorsDarkThemeTargetContrast { get; set; }
        public bool MenuItemImageUseCache { get; set; }
        public bool MenuItemDropdownPostponeTranslationAndStyle { get; set; }
        public double? DpiScaleOfScreen { get; set; }
        public System.Drawing.Color ToolStripDropDownBackground { get; set; }
    }
}
