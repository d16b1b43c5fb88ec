/*
 * Holds the whole marker-matching session: a collection of per-tooth implant parts selection
 * models and a collection of per-tooth marker matching models, plus the entry of each that is
 * current. The two collections are set once by the constructor. The current-tooth properties are
 * settable and null when no tooth is current.
 */
#nullable enable
using System.Collections.Generic;
using DentalConfig.ComponentModel;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public class MarkerMatchingMainModel : NotifyPropertyChangedBase
    {
        public MarkerMatchingMainModel(IReadOnlyCollection<ImplantPartsSelectionForToothModel> implantPartsSelectionForTeeth, 
                                       IReadOnlyCollection<MarkerMatchingForToothModel> markerMatchingModelsForTeeth)
        {
            ImplantPartsSelectionForTeeth = implantPartsSelectionForTeeth;
            MarkerMatchingModelsForTeeth = markerMatchingModelsForTeeth;
        }

        public IReadOnlyCollection<ImplantPartsSelectionForToothModel> ImplantPartsSelectionForTeeth { get; }
        /// <summary>
        /// Nothing here checks that the assigned model belongs to ImplantPartsSelectionForTeeth.
        /// </summary>
        public ImplantPartsSelectionForToothModel? ImplantPartsSelectionForCurrentTooth { get; set; }
        public IReadOnlyCollection<MarkerMatchingForToothModel> MarkerMatchingModelsForTeeth { get; }
        public MarkerMatchingForToothModel? MarkerMatchingModelForCurrentTooth { get; set; }
    }
}
