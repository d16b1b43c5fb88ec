// Stand-in for the CAD host's DentalGUIHelper.RecoloredPresenter: shows its child recoloured with Fill (it holds the brush; the recolouring shader is the host's).
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class RecoloredPresenter : Decorator
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(System.Windows.Media.Brush), typeof(RecoloredPresenter));

        public System.Windows.Media.Brush Fill
        {
            get { return (System.Windows.Media.Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }
}
