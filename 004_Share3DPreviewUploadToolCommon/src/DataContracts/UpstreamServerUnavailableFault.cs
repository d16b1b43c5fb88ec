/*
 * Data contract whose only serialized member is a message text, supplied through the constructor.
 */
using System.Runtime.Serialization;




namespace Share3DPreviewUploadTool.Common.DataContracts
{
	[DataContract]
	public class UpstreamServerUnavailableFault
	{
        public UpstreamServerUnavailableFault(string message)
        {
            this.Message = message;
        }

	    /// <summary>
	    /// Serialized under the name Message, and the setter allows it to be replaced after
	    /// construction.
	    /// </summary>
	    [DataMember(Name = "Message")]
        public string Message { get; set; }
    }
}
