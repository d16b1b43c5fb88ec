namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using DentalConfig;
    using DentalData;
    using DentalProcessors;

    /// <summary>
    /// The selection of the teeth that influence the articulator's movements: the user marks parts with the brush, and the
    /// teeth all of whose parts are marked drop out of the articulator's tooth lists.
    /// </summary>
    public class ArticulatorToothSelection : UserControl, ISelfTest
    {
        /// <summary>
        /// The texture channel of the parts that holds the brush selection (channel 0 is the part's own texture).
        /// </summary>
        public const int ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel = 2;

        /// <summary>
        /// The data of the self test: the parts to select with the brush.
        /// </summary>
        public class SelfTestDataTokenArticulatorToothSelection : SelfTestDataToken
        {
            public List<ToothPart> PartsToModify { get; set; }
        }

        private readonly ArticulatorProcessor _processor;

        public ArticulatorToothSelection(ArticulatorProcessor processor)
        {
            _processor = processor;
            var accept = new Button { Content = ConfigBase.Translation["Accept"] };
            accept.Click += (s, e) =>
            {
                ActualizeArticulationLists();
                Window.GetWindow(this)?.Close();
            };
            var cancel = new Button { Content = ConfigBase.Translation["Cancel"] };
            cancel.Click += (s, e) =>
            {
                ArticulatorToothSelectionWithBrush.StoreOrRestoreTempValuesBackups(_processor.PossibleParts, false, ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
                ArticulatorToothSelectionCancelled?.Invoke(this, EventArgs.Empty);
                Window.GetWindow(this)?.Close();
            };
            var panel = new StackPanel();
            panel.Children.Add(accept);
            panel.Children.Add(cancel);
            Content = panel;
            ArticulatorToothSelectionWithBrush.UseModel(_processor.PossibleParts, _processor.GetJaw()?.ArticulatorUseModelPartsAsScanData ?? false, ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel, !ArticulatorToothSelectionWithBrush.IsBackupExists(_processor.PossibleParts));
        }

        public event ArticulatorToothSelectionChangedEventHandler ArticulatorToothSelectionChanged;

        public event ArticulatorToothSelectionCancelledEventHandler ArticulatorToothSelectionCancelled;

        /// <summary>
        /// Gives the processor its tooth lists without the teeth the brush selected completely, and tells the listeners.
        /// </summary>
        public void ActualizeArticulationLists()
        {
            _processor.getArticulatorTeethLists(out List<Tooth> atTheBack, out List<Tooth> inTheFront, out List<Tooth> onlyFrontTeethMove, out List<Tooth> onlyBackTeethMove);
            ActualizeArticulationLists(_processor, ref atTheBack, ref inTheFront, ref onlyFrontTeethMove, ref onlyBackTeethMove);
            _processor.setArticulatorTeethLists(atTheBack, inTheFront, onlyFrontTeethMove, onlyBackTeethMove);
            ArticulatorToothSelectionChanged?.Invoke(this, new ArticulatorToothSelectionChangedEventArgs(atTheBack, inTheFront, onlyFrontTeethMove, onlyBackTeethMove));
        }

        /// <summary>
        /// Drops from the lists the teeth whose parts (among the processor's) the brush all selected.
        /// </summary>
        public static void ActualizeArticulationLists(ArticulatorProcessor processor, ref List<Tooth> articulatorTeethAtTheBack, ref List<Tooth> articulatorTeethInTheFront, ref List<Tooth> articulatorOnlyFrontTeethMove, ref List<Tooth> articulatorOnlyBackTeethMove)
        {
            List<ToothPart> possibleParts = processor.PossibleParts;
            Func<Tooth, bool> selected = tooth =>
            {
                List<ToothPart> parts = tooth.Parts.Where(possibleParts.Contains).ToList();
                return parts.Count > 0 && parts.All(ArticulatorToothSelectionWithBrush.IsBackupExists);
            };
            articulatorTeethAtTheBack = articulatorTeethAtTheBack?.Where(t => !selected(t)).ToList();
            articulatorTeethInTheFront = articulatorTeethInTheFront?.Where(t => !selected(t)).ToList();
            articulatorOnlyFrontTeethMove = articulatorOnlyFrontTeethMove?.Where(t => !selected(t)).ToList();
            articulatorOnlyBackTeethMove = articulatorOnlyBackTeethMove?.Where(t => !selected(t)).ToList();
        }

        /// <summary>
        /// Selects the token's parts with the brush and hands the lists to the processor.
        /// </summary>
        public Task<bool> SelfTestRunScenario(SelfTestDataToken selfTestDataToken)
        {
            if (selfTestDataToken is SelfTestDataTokenArticulatorToothSelection token && token.PartsToModify != null)
            {
                ArticulatorToothSelectionWithBrush.StoreOrRestoreTempValuesBackups(token.PartsToModify, true, ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
                ActualizeArticulationLists();
            }
            return Task.FromResult(true);
        }
    }
}
