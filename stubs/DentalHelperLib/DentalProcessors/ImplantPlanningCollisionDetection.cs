// Stand-in for the CAD host's collision detection of an implant planning processor (nerve, sinus and invasive parts); the collision test and colouring are the host's geometry.
using DentalData;

namespace DentalProcessors
{
    public class ImplantPlanningCollisionDetection
    {
        public void StoreAcceptedCollisionsBackup(Jaw jaw)
        {
        }

        public void RestoreKeepsOriginalColorEvenOnCollisionBackup()
        {
        }

        public void UpdateNerveAndInvasivePartsCollisions(Jaw jaw, Scene scene)
        {
        }

        public void UpdateSinusSegmentationAndInvasivePartsCollisions(Jaw jaw, Scene scene)
        {
        }

        // No collision test here: none is found, so there is nothing to tell the user and the caller may go on.
        public bool RunCollisionDetectionAndInformUserAboutResult(Jaw jaw, Scene scene, ToothPartTypeCollection parts, bool askUser = true) => true;
    }
}
