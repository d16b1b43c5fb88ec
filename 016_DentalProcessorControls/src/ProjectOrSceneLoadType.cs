/*
 * Serializable load source: unknown, jaw import, project file, or scene file.
 */
namespace DentalProcessorControls
{
    using System;

    [Serializable]
    public enum ProjectOrSceneLoadType
    {
        Unkown = 0,
        ImportJaw = 1,
        DentalProjectFile = 2,
        SceneFile = 3
    }
}
