/*
 * Exception type for configuration errors, derived from ClientException. Its three constructors
 * pass the message, the inner exception or the serialization data straight to the base class
 * without adding any state of their own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace briviNor.Pechkin.Sdk.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class ConfigurationException : ClientException
    {
        public ConfigurationException(string message)
            : base(message)
        {
        }

        public ConfigurationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
