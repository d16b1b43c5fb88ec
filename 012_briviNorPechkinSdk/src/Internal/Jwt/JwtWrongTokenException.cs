/*
 * Exception type for a rejected JWT, with the standard message, inner-exception and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    internal class JwtWrongTokenException : Exception
    {
        public JwtWrongTokenException()
        {
        }

        public JwtWrongTokenException(string message)
            : base(message)
        {
        }

        public JwtWrongTokenException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Public serialization constructor, so this type can be rebuilt from SerializationInfo.
        /// </summary>
        public JwtWrongTokenException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
