/*
 * Code-behind for a signature control that binds to itself: setting DataContext to the instance
 * lets markup bindings read SignatureDate, and each assignment raises PropertyChanged so bound
 * elements refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls.PrintReport
{
    /// <summary>
    /// Interaction logic for SignatureField.xaml
    /// </summary>
    public partial class SignatureField : UserControl, INotifyPropertyChanged
    {
        public DateTime SignatureDate
        {
            get { return _signatureDate; }
            // Notifies even when the new date equals the old one; CallerMemberName supplies
            // "SignatureDate" as the property name.
            set { _signatureDate = value; OnPropertyChanged();  }
        }

        public SignatureField()
        {
            InitializeComponent();
            DataContext = this;
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private DateTime _signatureDate;
    }
}
