/*
 * Steers a directional light with the mouse. Each TimerTick turns the cursor position into a
 * direction for light slot 1, sets that light's material colours, switches off light 0 and forces
 * a redraw. Dispose raises the disposed event, switches light 0 back on, switches light 1 off and
 * redraws. It then drops the scene reference, so later Dispose calls do nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DentalData;

namespace DentalProcessorControls.SmileDesign.ViewerObjects
{
    internal class SimplifiedMagicLantern : IDisposable
    {
        private Scene scene;

        public event EventHandler<EventArgs> MagicLanternDisposedEvent;


        public SimplifiedMagicLantern(Scene scene)
        {
            this.scene = scene;
        }

        [SuppressMessage("ReSharper", "SuggestVarOrType_BuiltInTypes")]
        internal void TimerTick(double colorAmbient, 
            double colorDiffuse, 
            double colorSpecular,
            double distance,
            Point mp)
        {
            // Clamps the cursor into the client area, then normalises it to 0..1 with y flipped so
            // the bottom edge is 0. For example, with an 800x600 client area, a cursor at
            // (200,150) gives x 0.25 and y 0.75.
            double cWidth = scene.ClientSize.Width;
            double cHeight = scene.ClientSize.Height;
            var cp = new System.Windows.Point(
                Math.Max(0, Math.Min(cWidth, mp.X)),
                Math.Max(0, Math.Min(cHeight, mp.Y)));
            var x = cp.X / cWidth;
            var y = 1 - (cp.Y / cHeight);

            var light = scene.GetLight(1);
            light.Enabled = true;
            var lFlags = scene.GetLightFlags(1);
            // The PrimaryLight flag is added to a local copy of the flags and only takes effect
            // when passed to SetLight below.
            lFlags |= DentalBaseDotNet.ViewerLightFlags.PrimaryLight;

            var m = light.Material;

            m.ColorAmbient = DentalBaseDotNet.Light.LightColorFromDouble(colorAmbient);
            m.ColorDiffuse = DentalBaseDotNet.Light.LightColorFromDouble(colorDiffuse);
            m.ColorSpecular = DentalBaseDotNet.Light.LightColorFromDouble(colorSpecular);
            m.ColorShininess = 1;
            light.Material = m;

            // Rescales x and y to -1..1; the example above gives (-0.5, 0.5, distance) before
            // normalising, so a larger distance tilts the light further toward the z axis.
            var d = new DentalBaseDotNet.Vec3((x * 2) - 1, (y * 2) - 1, distance);
            d.Normalize();
            light.Direction = d;

            // Disable headlight
            scene.SetLight(0, false);
            scene.SetLight(1, light, lFlags);

            scene.EnforceDrawNow();
            scene.IdleMode = false;
        }

        public void Dispose()
        {
            if (scene != null)
            {
                // The event is raised with a null sender, before the lights are restored.
                MagicLanternDisposedEvent?.Invoke(null, EventArgs.Empty);

                // Reset (enable head light, disable magic lantern)
                scene.SetLight(0, true);
                scene.SetLight(1, false);
                scene.EnforceDrawNow();
                scene.IdleMode = false;
                scene = null;
            }
        }
    }
}
