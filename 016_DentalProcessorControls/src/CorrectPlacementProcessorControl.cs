using System.Collections.Generic;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// The contact point editing of the placement controls.
    /// </summary>
    public static class CorrectPlacementProcessorControl
    {
        /// <summary>
        /// Accepts the meshes the contact point editor moved: their current data is stored as one backup step, the state
        /// the step ends with.
        /// </summary>
        public static bool MoveContactPointAccept(List<ToothPart> meshDirtyList)
        {
            ViewerObject.Backup_StoreData_And_Synchronize(meshDirtyList);
            return true;
        }
    }
}
