// Stand-in for MaterialDesignThemes.Wpf.Card: a content control drawn as a card.
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class Card : ContentControl
    {
    }
}
