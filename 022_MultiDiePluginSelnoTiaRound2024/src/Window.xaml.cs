/*
 * Hosts the multi-die control named bscMultiDie, registers two legend colors, gives dies 1 to 3
 * color keys and die 1 a description, and opens a new window titled with the die number when a die
 * is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MultiDiePlugin.Common;

namespace MultiDiePlugin.SelnoTiaRound2024
{
    /// <summary>
    /// Interaction logic for Window.xaml
    /// </summary>
    public partial class Window : System.Windows.Window
    {
        public Window()
        {
            InitializeComponent();
            this.bscMultiDie.DieClicked += bscMultiDie_DieClicked;

            // Legend entries must exist before the ColorKey assignments below, because setting a
            // key looks up its color in the legend at that moment; a key missing from the legend
            // highlights the die yellow.
            bscMultiDie.AddLegend("Krone", Colors.Honeydew);
            bscMultiDie.AddLegend("Pontic", Colors.HotPink);
            this.bscMultiDie[1].ColorKey = "Krone";
            this.bscMultiDie[1].Description = "Patinet 1";
            this.bscMultiDie[3].ColorKey = "Krone";
            this.bscMultiDie[2].ColorKey = "Pontic";
        }

        private void bscMultiDie_DieClicked(DieEventArgs e)
        {
            // Each click opens a fresh instance of this window, which repeats the same legend and
            // die setup.
            Window win = new Window();
            win.Title = "Die " + e.DieNumber.ToString();
            win.Show();
        }
    }
}
