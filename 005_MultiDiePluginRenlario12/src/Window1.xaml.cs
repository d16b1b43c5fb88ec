/*
 * Hosts a die selection control as a demo. It registers two legend colours, gives colour keys and
 * a description to the first three dies, and opens an empty window titled with the die number when
 * a die is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MultiDiePlugin.Common;

namespace MultiDiePlugin.Renlario_12
{
  public partial class Window1 : Window
  {

    public Window1()
    {
      try
      {
        InitializeComponent();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.StackTrace);
      }
      bscMultiDie.DieClicked += new DieClickedHandler(bscMultiDie_DieClicked);
      // Legend entries are added before the keys so the dies take these colours instead of the
      // yellow fallback.
      bscMultiDie.AddLegend("Krone", Colors.Honeydew);
      bscMultiDie.AddLegend("Pontic", Colors.HotPink);
      bscMultiDie[1].ColorKey = "Krone";
      bscMultiDie[1].Description = "Patinet 1";
      bscMultiDie[3].ColorKey = "Krone";
      bscMultiDie[2].ColorKey = "Pontic";
    }
    void bscMultiDie_DieClicked(DieEventArgs e)
    {
      var window = new Window();
      window.Title = "Die " + e.DieNumber.ToString();
      window.Show();
    }

    void Button_Click(object sender, RoutedEventArgs e)
    {
    }
  }
}
