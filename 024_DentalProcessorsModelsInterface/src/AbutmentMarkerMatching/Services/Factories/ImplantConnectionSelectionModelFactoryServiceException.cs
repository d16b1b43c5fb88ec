/*
 * Wraps any exception from the implant connection selection model factory service with a fixed
 * message, keeping the original as InnerException.
 */
using System;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
public class ImplantConnectionSelectionModelFactoryServiceException : Exception
{
	public ImplantConnectionSelectionModelFactoryServiceException(Exception innerException) : base("An error occurred in the ImplantConnectionSelectionModelFactoryService.", innerException) { }
}
