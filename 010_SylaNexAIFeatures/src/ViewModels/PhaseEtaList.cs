using System.Collections.Generic;
using DentalConfig.Behavior;

// ReSharper disable once CheckNamespace
namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Non-generic list of PhaseETA entries; it adds no members.
/// </summary>
internal class PhaseEtaList : List<PhaseETA>
{
}
