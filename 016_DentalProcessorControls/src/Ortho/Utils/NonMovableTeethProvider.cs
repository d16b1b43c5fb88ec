/*
 * Decides which teeth may not be moved, either from a fixed list of tooth numbers per alignment
 * engine or from the mode stored on each tooth of a jaw. IsNonMovableByEngine builds the engine
 * list again on every call and checks whether the number is in it.
 */
using DentalData;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls.Ortho.Utils
{
    class NonMovableTeethProvider
    {
        public static IReadOnlyList<int> GetNonMovableTeethByEngine(ToothAlignmentEngine engine)
        {
            switch (engine)
            {
                case ToothAlignmentEngine.ChairSide:
                    // ChairSide fixes twelve tooth numbers in four groups of three, and Libra's
                    // eight numbers are a subset of these.
                    return new List<int> { 16, 17, 18,
                                           26, 27, 28,
                                           36, 37, 38,
                                           46, 47, 48 };
                case ToothAlignmentEngine.Libra:
                    return new List<int> { 17, 18,
                                           27, 28,
                                           37, 38,
                                           47, 48 };
                case ToothAlignmentEngine.Model:
                    // Model, and any engine value not listed, gives an empty list, so no tooth
                    // counts as non-movable by engine.
                    return new List<int>();
                default:
                    return new List<int>();
            }
        }

        public static bool IsNonMovableByEngine(int toothNumber, ToothAlignmentEngine engine)
        {
            var nonMovables = GetNonMovableTeethByEngine(engine);
            return nonMovables.Contains(toothNumber);
        }

        /// <summary>
        /// These results come from each tooth's stored mode rather than from the engine, and they
        /// keep the order of jaw.Teeth.
        /// </summary>
        public static IReadOnlyList<int> GetNonMovableTeethFdi(IJaw jaw)
        {
            return jaw.Teeth
                .Where(DentalHelperLib.Ortho.DataManager.HasNonMovableToothMode)
                .Select(tooth => tooth.ToothNumber)
                .ToList();
        }

        public static IReadOnlyList<int> GetMovableTeethFdi(IJaw jaw)
        {
            return jaw.Teeth
                .Where(DentalHelperLib.Ortho.DataManager.HasMovableToothMode)
                .Select(tooth => tooth.ToothNumber)
                .ToList();
        }
    }
}
