using System;

namespace DentalProcessors.Models.Interface;

/// <summary>
/// Only interfaces can carry this attribute. The given type is stored as is and never checked here.
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
public class ProcessorExistsInCLIWithDifferentInterfaceAttribute : Attribute
{
	/// <summary>
	/// The specific interface type within the same interface as the attribute's assigned member.
	/// </summary>
	public Type CLIInterfaceType { get; }

	public ProcessorExistsInCLIWithDifferentInterfaceAttribute(Type cliInterfaceType)
	{
		CLIInterfaceType = cliInterfaceType;
	}
}
