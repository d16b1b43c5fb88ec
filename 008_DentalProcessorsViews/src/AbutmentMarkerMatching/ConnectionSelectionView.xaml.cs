/*
 * Code-behind for a view whose behaviour is defined in its markup; it only loads its components.
 */
using System.Windows;
using DentalHelperLib;
using DentalGUIHelper;
using DentalConfig;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class ConnectionSelectionView
    {
        public ConnectionSelectionView()
        {
            this.InitializeComponent();
        }
    }
}
