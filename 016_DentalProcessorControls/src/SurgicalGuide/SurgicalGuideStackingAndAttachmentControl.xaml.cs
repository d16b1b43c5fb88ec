/*
 * A user control for surgical guide layer stacking and attachments. Its event handlers pass each
 * UI event on to the parent layer creator control, which supplies the behaviour; with no parent
 * they do nothing. The show/hide handler also records the layer's visibility in the parent's
 * dictionary before forwarding. Disposing the control disposes the attachment control inside the
 * expander.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls.SurgicalGuide
{
   /// <summary>
   /// Interaction logic for SurgicalGuideStackingAndAttachmentControl.xaml
   /// </summary>
   public partial class SurgicalGuideStackingAndAttachmentControl : UserControl, INotifyPropertyChanged, IDisposable
   {
      private SurgicalGuideLayerCreatorControl _parentControl;
      public SurgicalGuideLayerCreatorControl ParentControl
      {
         get { return _parentControl; }
         set
         {
            _parentControl = value;
            RaisePropertyChanged();
         }
      }
      public FrameworkElement PlacementTarget { get; set; }

      public SurgicalGuideStackingAndAttachmentControl(SurgicalGuideLayerCreatorControl parentControl, FrameworkElement placementTarget)
      {
         InitializeComponent();
         // Set through the property after InitializeComponent so that bindings created by the XAML
         // receive the change notification.
         this.ParentControl = parentControl;
         PlacementTarget = placementTarget;
      }
   


      public void Dispose()
      {
         Dispose(true);
      }
      protected virtual void Dispose(bool disposing)
      {
         // The disposing flag is not checked, and the null-conditional call skips disposal when
         // the attachment control does not exist.
         attachmentControlInExpander?.Dispose();
      }
      

      public void UpdateLayerWithAttachmentsVisibility(object layer, bool show)
      {
         // A null layer cannot serve as a dictionary key, and with no parent there is no
         // dictionary, so both cases return without recording anything.
         if (layer == null || ParentControl == null) return;
         ParentControl.LayerWithAttachmentsShownOrHiddenDictionary[layer] = show;
      }
      

      private void UseAsBaseLayerSwitcher_Unchecked(object sender, RoutedEventArgs e)
      {
         ParentControl?.UseAsBaseLayerSwitcher_Unchecked(sender, e);
      }

      private void UseAsBaseLayerSwitcher_Checked(object sender, RoutedEventArgs e)
      {
         ParentControl?.UseAsBaseLayerSwitcher_Checked(sender, e);
      }

      private void AddStackableLayer_Click(object sender, RoutedEventArgs e)
      {
         ParentControl?.AddStackableLayer_Click(sender, e);
      }

      private void RemoveStackableLayer_Click(object sender, RoutedEventArgs e)
      {
         ParentControl?.RemoveStackableLayer_Click(sender, e);
      }

      private void ShowHideLayer_Click(object sender, RoutedEventArgs e)
      {
         if (e.OriginalSource is CheckBox cbox && cbox.DataContext != null)
         {
            // Stores the negation of the check state: a checked box records false, while an
            // unchecked or indeterminate box records true.
            UpdateLayerWithAttachmentsVisibility(cbox.DataContext, !(cbox.IsChecked ?? false));
         }


         // The dictionary entry is already written when the parent's handler runs.
         ParentControl?.ShowHideLayer_Click(sender, e);
      }

      private void ActiveLayerAttachment_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         ParentControl?.ActiveLayerAttachment_SelectionChanged(sender, e);
      }

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// CallerMemberName fills in the caller's name, so the ParentControl setter raises
      /// "ParentControl".
      /// </summary>
      protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
