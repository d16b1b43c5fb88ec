/*
 * Holds the jaw, scene and list of tooth parts that manual registration works on, all fixed at
 * construction; only the selection mode can change afterwards, and that is how the point being
 * picked is switched.
 */
using System.Collections.Generic;
using DentalData;

namespace DentalProcessorControls.GothicArchTracer.Models;

public class GothicArchTracerManualRegistrationModel
{
    public IJaw Jaw { get; }
    public IScene Scene { get; }
    public GothicArchTracerManualRegistrationSelectionMode RegistrationSelectionMode { get; set; }
    public List<ToothPart> PartToModifyIncludingGetModifiedPartsIndirectly { get; }
    public GothicArchTracerManualRegistrationModel(IJaw jaw,
                                                   IScene scene,
                                                   List<ToothPart> partToModifyIncludingGetModifiedPartsIndirectly)
    {
        Jaw = jaw;
        Scene = scene;
        PartToModifyIncludingGetModifiedPartsIndirectly = partToModifyIncludingGetModifiedPartsIndirectly;
    }
}
