/*
 * Event data for an articulator tooth selection change, built either from a message text or from
 * four tooth lists. Each constructor fills only its own properties and leaves the others null.
 */
using System;
using System.Collections.Generic;
using DentalData;

namespace DentalProcessorControls
{
    public class ArticulatorToothSelectionChangedEventArgs : EventArgs
    {
        public ArticulatorToothSelectionChangedEventArgs(string message)
        {
            SelectedTeethMessage = message;
        }

        public string SelectedTeethMessage { get; private set; }

        /// <summary>
        /// Carries the articulator's tooth lists after a selection change.
        /// </summary>
        public ArticulatorToothSelectionChangedEventArgs(List<Tooth> articulatorTeethAtTheBack, List<Tooth> articulatorTeethInTheFront, List<Tooth> articulatorOnlyFrontTeethMove, List<Tooth> articulatorOnlyBackTeethMove)
        {
            // The lists are stored by reference as passed, so null arguments stay null and later
            // changes made by the sender show through here.
            ArticulatorTeethAtTheBack = articulatorTeethAtTheBack;
            ArticulatorTeethInTheFront = articulatorTeethInTheFront;
            ArticulatorOnlyFrontTeethMove = articulatorOnlyFrontTeethMove;
            ArticulatorOnlyBackTeethMove = articulatorOnlyBackTeethMove;
        }

        public List<Tooth> ArticulatorTeethAtTheBack { get; private set; }

        public List<Tooth> ArticulatorTeethInTheFront { get; private set; }

        public List<Tooth> ArticulatorOnlyFrontTeethMove { get; private set; }

        public List<Tooth> ArticulatorOnlyBackTeethMove { get; private set; }
    }
}
