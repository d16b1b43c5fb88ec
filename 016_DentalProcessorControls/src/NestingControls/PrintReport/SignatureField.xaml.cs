/*
 * User control that exposes a signature date for its own XAML to bind to. It sets itself as its
 * DataContext and raises PropertyChanged from the SignatureDate setter, so a bound view refreshes
 * when the date is assigned.
 */
using System;
using System.ComponentModel;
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
            get => _signatureDate;
            set
            {
                _signatureDate = value;
                // The event is raised on every assignment, including when the new date equals the
                // old one.
                OnPropertyChanged(nameof(SignatureDate));
            }
        }

        private DateTime _signatureDate;

        public SignatureField()
        {
            InitializeComponent();
            // Setting the DataContext to the control itself makes bindings in its XAML resolve
            // against properties such as SignatureDate.
            DataContext = this;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
