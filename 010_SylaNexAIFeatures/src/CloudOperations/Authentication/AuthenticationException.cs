/*
 * Signals failed authentication or an unreachable service, carrying an operation id, a message and
 * the underlying cause.
 */
using System;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

internal class AuthenticationException : CloudOperationException
{
   public AuthenticationException(string operationId, string message, Exception? inner)
      : base(operationId, message, inner)
   {
   }
}
