// Stand-in for the CAD host's treatment list entry (SylaNex.DataAccess.Model.Treatment.TreatmentDescription).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SylaNex.DataAccess.Model.Treatment
{
    public class TreatmentDescription : INotifyPropertyChanged
    {
        private int _moonlighting;
        private object _aiDesignStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        public long RecordId { get; set; }
        public string CaseId { get; set; }
        public DateTime Date { get; set; }
        public string ProjectId { get; set; }
        /// <summary>The folder of the project files.</summary>
        public string FullPath { get; set; }
        public Guid? ProjectGUID { get; set; }
        public string ImportedOrderId { get; set; }

        /// <summary>1 for a deleted treatment.</summary>
        public int Moonlighting { get => _moonlighting; set => Set(ref _moonlighting, value); }

        /// <summary>The AI design status view model the AI features assign.</summary>
        public object AIDesignStatus { get => _aiDesignStatus; set => Set(ref _aiDesignStatus, value); }

        public string GetProjectId() => ProjectId;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
