// Stand-in for MaterialDesignThemes.Wpf.PackIconKind: the icon kinds the XAML names.
namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        MenuDown,
    }
}
