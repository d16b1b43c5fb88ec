#nullable enable
using DentalConfig.ComponentModel;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// Pairs the prosthetic selection and the connection selection for one tooth. Neither child's
    /// ParentModel is set here, so each stays null unless it is assigned elsewhere.
    /// </summary>
    public class ImplantPartsSelectionForToothModel : NotifyPropertyChangedBase
    {
        public ImplantPartsSelectionForToothModel(Tooth tooth, 
                                                  ProstheticSelectionModel prostheticSelectionModel,
                                                  ImplantConnectionSelectionModel implantConnectionSelectionModel)
        {
            Tooth = tooth;
            ProstheticSelectionModel = prostheticSelectionModel;
            ImplantConnectionSelectionModel = implantConnectionSelectionModel;
        }

        public Tooth Tooth { get; }
        public ProstheticSelectionModel ProstheticSelectionModel { get; }
        public ImplantConnectionSelectionModel ImplantConnectionSelectionModel { get; }
        /// <summary>
        /// These flags are independent auto-properties. Nothing here keeps them consistent, so "not
        /// installed" and "different version" can both be true at once.
        /// </summary>
        public bool IsProstheticPositioned { get; set; }

        /// <summary>
        /// Used for controlling, such as in the navigator tree, whether the prosthetic is not installed for a given tooth
        /// </summary>
        public bool IsProstheticNotInstalled { get; set; }

        /// <summary>
        /// Used for controlling, such as in the navigator tree, whether the prosthetic is of a different version than the one installed for a given tooth
        /// </summary>
        public bool IsProstheticOfDifferentVersionThanInstalled { get; set; }

        /// <summary>
        /// Used for indicating user progress in the wizard window of <see cref="ImplantPartsSelectionForToothModel"/>s
        /// </summary>
        public bool IsNotificationForCompletionPending { get; set; }
    }
}
