// Stand-in for the CAD host's DentalHelperLib.SmileDesignRenderEffectProvider: the SollaDor render effects of the smile design workflow; drawing is the host's renderer.
using DentalData;

namespace DentalHelperLib
{
    public static class SmileDesignRenderEffectProvider
    {
        // Applies the effects to the part with the given modes, apart from the global draw modes; the renderer does the work.
        public static void ApplySollaDorDecoupled(ToothPart part, bool forceUpdateOfValueSettings, bool forceRedraw, bool sollaDorEnabled, RenderEffectDrawMode sollaDorMode, SmileDesignDrawMode smileDesignDrawMode)
        {
        }

        // Re-applies the effects of the part; the renderer does the work.
        public static void RefreshSollaDor(ToothPart part, bool force, bool forceRedraw)
        {
        }

        // The smile design draw mode set last.
        public static SmileDesignDrawMode SmileDesignDrawMode { get; private set; }

        // Sets the draw modes for one scene and jaw apart from the global ones (the scene manager's scenes); the renderer does the work.
        public static void SetSmileDesignDrawModeDecoupled(SmileDesignDrawMode smileDesignDrawMode, RenderEffectDrawMode drawMode, SmileDesignDrawMode mergeMode, int priority, Scene scene, Jaw jaw, bool forceUpdateOfValueSettings)
        {
            SmileDesignDrawMode = smileDesignDrawMode;
        }
    }
}
