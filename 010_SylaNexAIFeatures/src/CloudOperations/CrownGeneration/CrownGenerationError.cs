namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

using System.Collections.Frozen;

/// <param name="Fdi">FDI tooth number of the tooth the error occurred for.
///		Might be 0 for errors that don't reference a particular tooth.</param>
/// <param name="ErrorType">Type of error. Only this property gets communicated to users.
///		It communicates the backend's suggestions on how they should deal with it.</param>
/// <param name="ErrorMessage">A developer facing error message. Appropriate for logging, for example.</param>
/// <param name="OutputInfoJson">Serialized <c>CrownGenerationOutputInfo</c>. Can be empty.</param>
internal record CrownGenerationError(int Fdi, CrownErrorType ErrorType, string ErrorMessage, string OutputInfoJson);
