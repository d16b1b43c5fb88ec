// Stand-in for the CAD host's DentalProcessors.MeshEditProcessor, the processor of the mesh editor (mark, cut, delete, close holes).
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessors
{
    public class MeshEditProcessor : IProcessor
    {
        public UndoRedoControlInformation m_UndoRedoControlInformation;

        // The texture channel the editor marks vertices in.
        public int TextureCoordIndex { get; set; }

        // The processor's name in the usage statistics.
        public string ProcessorTypeStatisticsString => GetType().Name;

        // The area of the largest island of marked vertices; there is no mesh kernel here, so no island is measured.
        public double CalculateLargestMarkedVertexIsland(List<ViewerObject> parts) => 0.0;

        // Marks the vertices of the parts closer than the distance to the other parts; no mesh kernel here, so none is marked.
        public void MarkVerticesCloserThan(List<ViewerObject> parts, List<ViewerObject> otherParts, double distance)
        {
        }

        // Deletes the marked vertices of the parts.
        public void DeleteMarkedVertices(List<ViewerObject> parts)
        {
            foreach (ViewerObject part in parts)
            {
                part.VertexCount -= part.MarkedVertexCount;
                part.MarkedVertexCount = 0;
            }
        }

        public void UnmarkAllVertices(List<ViewerObject> parts)
        {
            foreach (ViewerObject part in parts)
                part.MarkedVertexCount = 0;
        }
    }
}
