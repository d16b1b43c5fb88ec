/*
 * Message describing a subwizard, with its steps and optional follow-up targets all stored as full
 * type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class EnterSubwizardMessage
    {
        public IEnumerable<string> ViewModelsOfSteps { get; set; }

        public string AfterCompletionContinueWith { get; set; }

        public string AfterCancellationContinueWith { get; set; }

        public EnterSubwizardMessage(IEnumerable<Type> viewModelsOfSteps, Type afterCompletionContinueWith = null, Type afterCancellationContinueWith = null)
        {
            // Select is lazy, so FullName is read on each enumeration; a null sequence throws
            // here.
            ViewModelsOfSteps = viewModelsOfSteps.Select(x => x.FullName);
            // A null type leaves the target null.
            AfterCompletionContinueWith = afterCompletionContinueWith?.FullName;
            AfterCancellationContinueWith = afterCancellationContinueWith?.FullName;
        }
    }
}
