// Stand-in for Microsoft.Extensions.Logging.Log4NetProviderOptions.
namespace Microsoft.Extensions.Logging
{
    public class Log4NetProviderOptions
    {
        /// <summary>True: log4net is configured elsewhere (by the application), not by the provider.</summary>
        public bool ExternalConfigurationSetup { get; set; }

        public Log4NetLoggingEventFactory LoggingEventFactory { get; set; } = new Log4NetLoggingEventFactory();
    }
}
