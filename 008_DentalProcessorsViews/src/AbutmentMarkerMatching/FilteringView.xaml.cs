/*
 * Code-behind for a view defined in its markup; it adds nothing beyond loading its components.
 */
using System.Windows;
using DentalHelperLib;
using DentalGUIHelper;
using DentalConfig;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class FilteringView
    {
        public FilteringView()
        {
            this.InitializeComponent();
        }
    }
}
