using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData.ImplantPlanning;
using DentalHelperLib;

namespace DentalProcessorControls.ImplantPlanning
{
   /// <summary>
   ///    The reference direction panel of DefineReferenceObjectsForImplantPlanningProcessorControl: the selected
   ///    direction object shows a handle sphere at each of its two handle positions.
   /// </summary>
   public partial class ImplantPlanningDefineReferenceDirectionControl : UserControl, INotifyPropertyChanged, IDisposable
   {
      /// <summary>
      /// Radius passed to each of the two handle spheres.
      /// </summary>
      private const double HandleRadius = 1;

      private ImplantPlanningReferenceDirectionObject _currentDirectionObject;
      private bool _pointPlacementActive;
      private List<SphereObject> handles = new List<SphereObject>();

      public ImplantPlanningDefineReferenceDirectionControl()
      {
         InitializeComponent();
         VisualTreeConfigurator.Walk(this);

         this.DataContext = this;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void RaisePropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      ///    Selecting a direction object places its handles; null removes them.
      /// </summary>
      public ImplantPlanningReferenceDirectionObject CurrentDirectionObject
      {
         get => _currentDirectionObject;
         set
         {
            // The field is set before the old handles are removed, so the new value is already in
            // place when the spheres are rebuilt.
            _currentDirectionObject = value;
            // The old spheres are disposed on every set, even when the same object is assigned
            // again, so handles never pile up in the list.
            RemoveHandles();
            if (value != null)
            {
               // The first handle is Handles.Key and the second is Handles.Value; the list keeps
               // that order.
               handles.Add(new SphereObject(ImplantPlanningHelper.ScenePrimary, value.Handles.Key, HandleRadius, true));
               handles.Add(new SphereObject(ImplantPlanningHelper.ScenePrimary, value.Handles.Value, HandleRadius, true));
            }

            RaisePropertyChanged(nameof(CurrentDirectionObject));
         }
      }

      public bool PointPlacementActive
      {
         get => _pointPlacementActive;
         set
         {
            _pointPlacementActive = value;
            RaisePropertyChanged(nameof(PointPlacementActive));
         }
      }

      public void PointPlacement_Cancel(object sender, RoutedEventArgs e)
      {
         PointPlacementActive = false;
      }

      public void SetHandleVisibility(bool visible)
      {
         // This changes only the spheres that exist now. A new selection creates fresh spheres,
         // and they do not take over this setting.
         handles.ForEach(h => h.Visible = visible);
      }

      private void RemoveHandles()
      {
         handles.ForEach(h => h.Dispose());
         handles.Clear();
      }

      public void Dispose()
      {
         // Point placement is ended before the handles go, and the handler does not use its null
         // arguments.
         PointPlacement_Cancel(null, null);
         RemoveHandles();
      }
   }
}
