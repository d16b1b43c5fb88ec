// Stand-in for the CAD host's DentalHelperLib.ExpertToolbarButton: a toolbar entry that starts a processor.
using System;
using System.Windows;
using DentalData;

namespace DentalHelperLib
{
    public class ExpertToolbarButton : FrameworkElement
    {
        public IProcessor Processor { get; set; }

        public Jaw Jaw { get; set; }

        public string ToothReductionPlanGroupColumn { get; set; }

        public string ToothReductionPlanGroupRow { get; set; }

        public string KeywordText { get; set; }

        public string ButtonText { get; set; }

        public string InternalIdentifierOfFunction { get; set; }

        public bool IsHighestPriorityProcessor { get; set; }

        public string KeywordIcon { get; set; }

        public string KeywordIconWithoutDimension { get; set; }

        public event EventHandler Click;

        public void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
