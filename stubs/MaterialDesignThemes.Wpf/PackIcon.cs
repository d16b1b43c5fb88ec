// Stand-in for MaterialDesignThemes.Wpf.PackIcon: an icon control chosen by its kind.
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }
}
