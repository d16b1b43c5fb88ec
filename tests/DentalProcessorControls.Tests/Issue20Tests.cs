using DentalData;

namespace DentalProcessorControls.Tests
{
    public class Issue20Tests
    {
        [Fact]
        public void CheckingAPartForRemovalReportsItUnlessTriggeringIsSuspended()
        {
            var part = new ToothPart();
            var reported = new List<(ToothPart, bool)>();
            var selectable = new SelectableToothPart(part, false);
            selectable.ToothPartSelected += (p, state) => reported.Add((p, state));

            selectable.IsChecked = true;
            selectable.IsChecked = true;
            selectable.TriggerCheckedChanged = false;
            selectable.IsChecked = false;
            selectable.TriggerCheckedChanged = true;
            selectable.IsChecked = true;

            Assert.Equal(new[] { (part, true), (part, true) }, reported);
            Assert.True(new SelectableToothPart(part).IsChecked);
        }
    }
}
