/*
 * Declares two operations that each take a mutable List of teeth, one updating used markers and
 * one undoing extractions.
 */
using System.Collections.Generic;

using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

public interface IScanAbutmentScanUpdateService
{
    void UpdateScanAbutmentScanUsedMarkers(List<Tooth> teeth);
    void UndoExtractions(List<Tooth> teeth);
}
