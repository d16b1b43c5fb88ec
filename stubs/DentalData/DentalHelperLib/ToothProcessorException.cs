// Stand-in for the CAD host's DentalHelperLib.ToothProcessorException, the error a processor step reports (kept in the DentalData stand-in, below part 024 whose IIProcessor names it).
namespace DentalHelperLib;

public class ToothProcessorException : Exception
{
    public ToothProcessorException() { }
    public ToothProcessorException(string message) : base(message) { }

    // Set when the step failed (rather than only warned).
    public bool Error { get; set; }

    // The reasons the step gives, one message each.
    public List<string> Reasons { get; set; } = new List<string>();

    // What went wrong, as the step's message.
    public string WhatWentWrong => Message;

    public string TranslateError() => DentalConfig.ConfigBase.Translation[Message];

    // Asks the user to accept a prototype feature; no dialog can be shown here, so it is not accepted.
    public static bool ShowPrototypeWarningMessage(string descriptionKey, bool showCancel) => false;

    public ToothProcessorException(string message, bool error) : base(message) => Error = error;

    // The errors added to the exception, with the tooth each is about.
    public List<KeyValuePair<string, DentalData.Tooth>> Errors { get; } = new();

    public void AddError(string message, DentalData.Tooth tooth)
    {
        Errors.Add(new KeyValuePair<string, DentalData.Tooth>(message, tooth));
        Error = true;
    }
}
