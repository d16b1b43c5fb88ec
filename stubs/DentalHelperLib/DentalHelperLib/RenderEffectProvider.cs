// Stand-in for the CAD host's DentalHelperLib.RenderEffectProvider: switches the SollaDor render effects (tooth colour shading) on parts; drawing is the host's renderer.
using DentalData;

namespace DentalHelperLib
{
    public static class RenderEffectProvider
    {
        // Keeps the SollaDor effects off while held; disposing it ends the hold.
        public class SollaDorTemporaryDisabledLock : IDisposable
        {
            public SollaDorTemporaryDisabledLock()
            {
            }

            public SollaDorTemporaryDisabledLock(Jaw jaw, Scene scene)
            {
            }

            public void Dispose()
            {
            }
        }

        // Keeps the SollaDor effects off for the named caller until the lock is disposed.
        public static SollaDorTemporaryDisabledLock SollaDorTemporaryDisabled(string caller) => new SollaDorTemporaryDisabledLock();

        // The file name postfix of the lite variant of an effect; the host sets it with its effects.
        public static string litePostfix { get; set; }

        // The effect files found in the render effects folder; the host fills this when it loads them.
        public static List<string> RenderEffectFileNames { get; } = new List<string>();

        public static bool SollaDorEnabled { get; private set; }

        public static RenderEffectDrawMode DrawMode { get; private set; }

        public static SmileDesignDrawMode SmileDesignDrawMode { get; private set; }

        // Raised when the draw mode is switched.
        public static event EventHandler RenderEffectDrawModeChanged;

        // The scenes drawn with an outline effect.
        public static HashSet<Scene> OutlinedScenes { get; } = new HashSet<Scene>();

        public static void SetOutline(Scene scene, bool enabled)
        {
            if (enabled)
                OutlinedScenes.Add(scene);
            else
                OutlinedScenes.Remove(scene);
        }

        // The smile design colours of the jaw feed the host's tooth shader; no shader here.
        public static void UpdateSmileDesignColors(Jaw jaw) { }

        // Sets the smile design draw mode again, e.g. after the parts were rebuilt.
        public static void ReapplySmileDesignDrawMode() => SetDrawModes(DrawMode, SmileDesignDrawMode);
        // Raised when the effect of a part was updated.
        public static event Action<ToothPart> OnRenderEffectProviderUpdatedPart;

        // The settings of the SollaDor effect for the part's teeth, material and colour: the host reads them from its effect
        // files; none here.
        public static RenderEffectSettings.RenderEffectSettings GetRenderEffectSettings(ToothPart part, List<int> toothNumbers, string material, string toothColor) => null;

        // Puts the part's SollaDor effect back on; the renderer does the work.
        public static void ApplySollaDor(ToothPart part, bool force)
        {
        }

        public static void SetDrawModes(RenderEffectDrawMode drawMode, SmileDesignDrawMode smileDesignDrawMode)
        {
            DrawMode = drawMode;
            SmileDesignDrawMode = smileDesignDrawMode;
            RenderEffectDrawModeChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void SetSollaDor(Scene scene, Jaw jaw, bool enabled)
        {
            SollaDorEnabled = enabled;
        }

        // Re-applies the effects of the parts; the renderer does the work.
        public static void RefreshSollaDor(Jaw jaw, bool force)
        {
        }

        public static void RefreshSollaDor(ToothPart part, bool force)
        {
        }

        // Removes the effects from the part; the renderer does the work.
        public static void ClearSollaDor(ToothPart part)
        {
        }

        // The parts of an effect file name: the name without extension and lite postfix, and whether it is the lite variant.
        public class RenderEffectFileNameInfo
        {
            public RenderEffectFileNameInfo(string fileName)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                IsLiteEffect = !string.IsNullOrEmpty(litePostfix) && name.EndsWith(litePostfix, StringComparison.OrdinalIgnoreCase);
                NameWithColor = IsLiteEffect ? name.Substring(0, name.Length - litePostfix.Length) : name;
                ToothColorName = NameWithColor;
            }

            public bool IsLiteEffect { get; }

            public string NameWithColor { get; }

            public string ToothColorName { get; }
        }

        // Takes the jaw's smile design settings (colours, shading) into the effects; the renderer does the work.
        public static void UpdateSmileDesignEffectSettings(Jaw jaw) { }

        // Sets the smile design draw mode, keeping the render effect draw mode.
        public static void SetSmileDesignDrawMode(SmileDesignDrawMode smileDesignDrawMode, bool forceUpdate) => SetDrawModes(DrawMode, smileDesignDrawMode);
        // Lets a control give its own render effect to a part.
        public static event Action<ToothPart> OnCustomRenderEffectHandler;
    }
}
