using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls
{
    /// <summary>
    /// The edit interfaces the production blank control has on its blanks (no file declares it; the control removes the
    /// one of a blank it deletes, and all of them when it is disposed).
    /// </summary>
    public class ProductionBlankProcessorEditInterfaceCoordinator
    {
        private readonly Dictionary<ToothPart, BasicEditInterface> _editInterfaces = new Dictionary<ToothPart, BasicEditInterface>();

        /// <summary>Removes the edit interface of the blank from the scene.</summary>
        public void RemoveEditInterface(ToothPart blank, ProductionBlankProcessorControl control)
        {
            if (blank != null && _editInterfaces.TryGetValue(blank, out var editInterface))
            {
                _editInterfaces.Remove(blank);
                editInterface.Dispose();
            }
        }

        /// <summary>Removes every edit interface the control has.</summary>
        public void Cleanup(ProductionBlankProcessorControl control)
        {
            foreach (var blank in _editInterfaces.Keys.ToList())
                RemoveEditInterface(blank, control);
        }
    }
}
