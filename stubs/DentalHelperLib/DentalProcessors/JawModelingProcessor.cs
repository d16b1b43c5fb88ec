// Stand-in for the CAD host's DentalProcessors.JawModelingProcessor, the jaw modeling engine (tooth chains, reference lines, jaw alignment).
using System.Xml.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class JawModelingProcessor : IProcessor
    {
        // The reference lines shown, as "line:jaw".
        public HashSet<string> ShownLines { get; } = new HashSet<string>();

        public bool ChainIsActive { get; private set; }

        // The on-the-fly freeforming of the placement controls; set by the control that starts it.
        public global::HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming OnTheFlyFreeformingHelper { get; set; }

        // The axes a part carries in its metadata are the engine's geometry; they are taken as valid here.
        public static bool AreToothPartAxesInMetaDataValidUpdateIfRequired(ToothPart part) => part != null;

        // A part the engine can work on has a mesh.
        public static bool InputTPMeshIsValidAndHasEnoughElements(ToothPart part) => part != null && part.TriangleCount > 0;

        // Preparing the jaw model is the engine's work; the stand-in has no engine, so nothing is prepared.
        public bool PrepareJawModel() => false;

        // The engine moves the chain with a dragged tooth; the stand-in has no engine.
        public void ReactToViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent) { }

        public int ChainInitialization { get; private set; }

        public double DeformationStrength { get; private set; }

        // A jaw is active when an applicable tooth sits in it (quadrants 1 and 2 upper, 3 and 4 lower).
        public bool IsJawActive(JawType jaw)
        {
            return ApplicableTeeth.Any(t => (t.ToothNumber / 10 is 1 or 2) == (jaw == JawType.UPPER_JAW));
        }

        // Writes the numbers of the jaw's applicable teeth; false when the file cannot be written.
        public bool SaveJawInfo(string fileName, JawType jaw)
        {
            try
            {
                new XElement("Jaw", new XAttribute("Type", jaw),
                    ApplicableTeeth.Where(t => (t.ToothNumber / 10 is 1 or 2) == (jaw == JawType.UPPER_JAW)).Select(t => new XElement("Tooth", t.ToothNumber))).Save(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void InitChain(int type) => ChainInitialization = type;
        public void ChainActive(bool active) => ChainIsActive = active;
        public void ChainDeformationStrength(double strength) => DeformationStrength = strength;

        public void ShowBuccalLine(bool show, JawType jaw) => Show("Buccal", show, jaw);
        public void ShowBuccocervicalLine(bool show, JawType jaw) => Show("Buccocervical", show, jaw);
        public void ShowBuccoocclusalLine(bool show, JawType jaw) => Show("Buccoocclusal", show, jaw);
        public void ShowCenterLine(bool show, JawType jaw) => Show("Center", show, jaw);
        public void ShowCentralFossaLine(bool show, JawType jaw) => Show("CentralFossa", show, jaw);
        public void ShowContactPointsLine(bool show, JawType jaw) => Show("ContactPoints", show, jaw);
        public void ShowLingualLine(bool show, JawType jaw) => Show("Lingual", show, jaw);
        public void ShowLinguocervicalLine(bool show, JawType jaw) => Show("Linguocervical", show, jaw);
        public void ShowLinguoocclusalLine(bool show, JawType jaw) => Show("Linguoocclusal", show, jaw);
        public void ShowPivotLines(bool show, JawType jaw) => Show("Pivot", show, jaw);

        private void Show(string line, bool show, JawType jaw)
        {
            if (show)
                ShownLines.Add(line + ":" + jaw);
            else
                ShownLines.Remove(line + ":" + jaw);
        }

        // The modeling engine's operations; the stand-in has no engine and leaves the jaw as it is.
        public void ChainTeethScalable(bool on) { }
        public void KeepChainTeethInContact(bool on) { }
        public void CorrectOcclusalTilt(bool on) { }
        public void CorrectBuccalTilt(bool on) { }
        public void RedActOnChain(bool on) { }
        public void ToothMoveFreeInChain(bool on) { }
        public void ChainControlsMustBeShown(bool on) { }
        public void ApplyReactionBetweenChains(bool on) { }
        public void InterpolateControls(int type) { }
        public void IntercuspJaws(JawType moving, JawType fixedJaw) { }
        public void AdaptJawsToScan() { }
        public void AlignJawsToScan() { }
        public void Constrain() { }
        public void DetectCervicalBorder() { }
        public void MinimizeChainEnergy() { }
        public void PlaceBetweenFixedContactPoints() { }
        public void PlaceBetweenToothControls() { }
        public void ProjectControlsOnScan() { }
        public void PutInContactChainTeeth() { }
        public void ReactBetweenChains() { }
        public void ResetChain() { }
        public void ResetJaw() { }
    }
}
