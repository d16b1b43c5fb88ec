/*
 * Holds the angle between two implants as a bindable row cell, raising change notifications for
 * its angle and display colour. The angle is calculated on construction and can be recalculated
 * later. It is filled in only when both implants are PlanningImplant instances that have a tooth
 * assigned.
 */
using DentalData.ImplantPlanning;
using DentalHelperLib;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace DentalProcessorControls.ImplantPlanning.UtilityTools
{
    public class AngleItem : INotifyPropertyChanged
    {
        /// <summary>
        /// NaN marks an angle that has not been calculated, and it stays NaN when the implants do
        /// not qualify.
        /// </summary>
        private double _angle = Double.NaN;
        private Brush _color = Brushes.LightGray;

        public double Angle
        {
            get { return _angle; }
            // Notification is raised on every assignment, even when the value is unchanged.
            set { _angle = value; RaisePropertyChanged("Angle");  }
        }

        public Tuple<IImplantInformation, IImplantInformation> Parents { get; set; }

        public Brush Color
        {
            get { return _color; }
            set { _color = value; RaisePropertyChanged("Color"); }
        }

        public AngleItem(IImplantInformation implant1, IImplantInformation implant2)
        {
            Parents = new Tuple<IImplantInformation, IImplantInformation>(implant1, implant2);
            CalculateAngleBetweenImplants();
        }

        /// <summary>
        /// When either implant is not a PlanningImplant or has no tooth, Angle keeps its previous
        /// value, which is NaN if it was never calculated.
        /// </summary>
        public void CalculateAngleBetweenImplants()
        {
            PlanningImplant p1 = Parents.Item1 as PlanningImplant;
            PlanningImplant p2 = Parents.Item2 as PlanningImplant;
            if (p1 != null && p2 != null && p1.Tooth != null && p2.Tooth != null)
                Angle = ImplantPlanningHelper.CalculateAngleBetweenImplants(p1, p2);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
