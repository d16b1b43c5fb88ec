using DentalData.ImplantPlanning;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalProcessorControls.ImplantPlanning.UtilityTools
{
    public class AngleRow : INotifyPropertyChanged
    {
        public IImplantInformation Implant { get; set; }
        public List<AngleItem> Angles { get; set; }

        public AngleRow(IImplantInformation implant, IEnumerable<AngleItem> angles)
        {
            this.Implant = implant;
            // Any sequence that is not a List is copied into a new List here, for example an array or a LINQ
            // query.
            this.Angles = angles as List<AngleItem> ?? (angles != null ? new List<AngleItem>(angles) : null);
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// No setter raises this event, so bindings do not see later changes to Implant or Angles.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
