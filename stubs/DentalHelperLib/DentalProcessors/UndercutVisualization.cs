// Stand-in for the CAD host's DentalProcessors.UndercutVisualization: colours the undercuts of the given parts of teeth (colouring is the host's).
using DentalData;

namespace DentalProcessors
{
    public static class UndercutVisualization
    {
        public static void EnableUndercutVisualizationForTeeth(List<Tooth> teeth, ToothPartTypeCollection partTypes)
        {
            foreach (ToothPart part in teeth.Select(t => t.GetPartByType(partTypes)).Where(p => p != null))
                part.UseVertexColoring = true;
        }

        public static void DisableUndercutVisualizationForTeeth(List<Tooth> teeth, ToothPartTypeCollection partTypes)
        {
            foreach (ToothPart part in teeth.Select(t => t.GetPartByType(partTypes)).Where(p => p != null))
                part.UseVertexColoring = false;
        }
    }
}
