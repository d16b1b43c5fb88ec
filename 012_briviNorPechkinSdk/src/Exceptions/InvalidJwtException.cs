/*
 * Exception type for an invalid JWT, derived from ClientException. Its three constructors pass the
 * message, the inner exception or the serialization data straight to the base class without adding
 * any state of their own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace briviNor.Pechkin.Sdk.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class InvalidJwtException : ClientException
    {
        public InvalidJwtException(string message)
            : base(message)
        {
        }

        public InvalidJwtException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InvalidJwtException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
