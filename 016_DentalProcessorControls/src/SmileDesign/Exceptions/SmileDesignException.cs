/*
 * Exception type for smile design errors, carrying only a message.
 */
using System;

namespace DentalProcessorControls.SmileDesign.Exceptions
{
    class SmileDesignException : Exception
    {
        public SmileDesignException(string message) : base(message)
        {
        }
    }
}
