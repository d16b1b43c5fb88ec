/*
 * Holds a bindable list of WPF elements keyed by string id for a debug window. AddView skips empty
 * ids, null elements and ids already present, so ids stay unique. RemoveView and ClearViews
 * dispose any entry that implements IDisposable before dropping it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalProcessorControls.SmileDesign.ViewModels.DebugTool
{
    public class SmileDesignDebugWindowModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        } // Notify that the property changed
        public ObservableCollection<FrameworkElementListElement> Views { get; set; } =
            new();

        public SmileDesignDebugWindowModel()
        {

        }

        public void AddView(string id, string name, FrameworkElement frameworkElement)
        {
            if (string.IsNullOrEmpty(id) || frameworkElement == null) { return; }
            // A repeated id keeps the first entry; its header and element are not replaced.
            if (ContainsView(id)) { return; }
            Views.Add(new FrameworkElementListElement(id, name, frameworkElement));
        }

        public void RemoveView(string id)
        {
            // An unknown id yields null, and removing null leaves the list unchanged because no
            // null entry is ever added.
            var element = Views.FirstOrDefault(element => element.Id == id);
            if (element is IDisposable disposable)
                disposable.Dispose();
            Views.Remove(element);
        }

        public bool ContainsView(string id)
        {
            // Linear scan with ordinal, case-sensitive string comparison, so "A" and "a" count as
            // different views.
            return Views.Any(element => element.Id == id);
        }

        public void ClearViews()
        {
            foreach (var element in Views)
            {
                if (element is IDisposable disposable)
                    disposable.Dispose();
            }
            // Clearing happens after the loop because changing the collection inside the foreach
            // would throw.
            Views.Clear();
        }

        /// <summary>
        /// Each list row raises property change notifications through MvvmLight's Set, which
        /// notifies only when the new value differs.
        /// </summary>
        public class FrameworkElementListElement : ViewModelBase
        {
            public FrameworkElementListElement(string id, string header, FrameworkElement frameworkElement)
            {
                this.Id = id;
                this.Header = header;
                this.FrameworkElement = frameworkElement;
            }

            private string id;
            public string Id
            {
                get { return id; }
                set { Set(ref id, value); }
            }

            private string header;
            public string Header
            {
                get { return header; }
                set { Set(ref header, value); }
            }

            private FrameworkElement frameworkElement;
            public FrameworkElement FrameworkElement
            {
                get { return frameworkElement; }
                set { Set(ref frameworkElement, value); }
            }
        }
    }

}
