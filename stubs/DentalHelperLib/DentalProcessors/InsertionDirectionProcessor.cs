// Stand-in for the CAD host's DentalProcessors.InsertionDirectionProcessor: the insertion directions of the teeth and the events of their editing.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class InsertionDirectionProcessor : IProcessor
    {
        public static event EventHandler InsertionDirectionProcessorChanged;

        public static event EventHandler InsertionDirectionEditActionFinished;

        public static void RaiseInsertionDirectionProcessorChanged(object sender) => InsertionDirectionProcessorChanged?.Invoke(sender, EventArgs.Empty);

        public static void RaiseInsertionDirectionEditActionFinished(object sender) => InsertionDirectionEditActionFinished?.Invoke(sender, EventArgs.Empty);

        // The axes are drawn by the host's viewer; the teeth and the mode last asked for are kept.
        public static List<Tooth> ShownAxisTeeth { get; private set; }

        public static int ShownAxisMode { get; private set; }

        public static void ShowAxisInsertion(List<Tooth> teeth, int mode)
        {
            ShownAxisTeeth = teeth;
            ShownAxisMode = mode;
        }

        public static void HideAxisInsertion(List<Tooth> teeth)
        {
            ShownAxisTeeth = null;
        }
    }
}
