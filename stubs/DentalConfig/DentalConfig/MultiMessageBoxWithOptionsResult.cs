// Stand-in for the CAD host's DentalConfig.MultiMessageBoxWithOptionsResult<T>: the button chosen and the options selected.
namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsResult<T>
    {
        public int Result { get; set; }
        public T SelectedOption { get; set; }
        public List<T> SelectedOptions { get; set; } = new();
    }
}
