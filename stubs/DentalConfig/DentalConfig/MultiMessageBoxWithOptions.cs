// Stand-in for the CAD host's DentalConfig.MultiMessageBoxWithOptions: no dialog can be shown here, so it answers
// MultiMessageBox.ChosenOption (-1, closed, unless the caller sets it) with the preselected options.
namespace DentalConfig
{
    public static class MultiMessageBoxWithOptions
    {
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, MultiMessageBoxOptionsSettings<T> settings, params string[] buttons)
        {
            var selected = (settings.PreselectedIndices ?? new List<int>()).Where(i => i >= 0 && i < settings.Options.Count).Select(i => settings.Options[i]).ToList();
            return new MultiMessageBoxWithOptionsResult<T>
            {
                Result = MultiMessageBox.ChosenOption,
                SelectedOptions = selected,
                SelectedOption = selected.Count > 0 ? selected[0] : settings.DefaultOption,
            };
        }
    }
}
