using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalProcessorControls.SmileDesign.Models;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// The smile design's display presets by name, and the one shown now: ChangeSetup cleans up the
    /// current preset and applies the new one to the open smile design's scene.
    /// </summary>
    public class VisualSetupManager
    {
        private static readonly Lazy<VisualSetupManager> _instance = new Lazy<VisualSetupManager>(() => new VisualSetupManager());

        public static VisualSetupManager Instance => _instance.Value;

        public Dictionary<string, VisualSetup> Setups { get; } = new Dictionary<string, VisualSetup>();

        public VisualSetup CurrentSetup { get; private set; }

        /// <summary>
        /// The preset of that name; null for none or an unknown name.
        /// </summary>
        public VisualSetup this[string name] => name != null && Setups.TryGetValue(name, out VisualSetup setup) ? setup : null;

        /// <summary>
        /// Shows the preset of that name; an unknown name changes nothing.
        /// </summary>
        public void ChangeSetup(string name)
        {
            VisualSetup setup = this[name];
            if (setup != null)
                ChangeSetup(setup);
        }

        public void ChangeSetup(VisualSetup setup)
        {
            SmileDesignModel model = SmileDesignModel.Instance;
            if (model == null || setup == null)
                return;
            CurrentSetup?.CleanUp(model, model.Scene);
            CurrentSetup = setup;
            setup.Apply(model, model.Scene, model.Jaw);
        }

        /// <summary>
        /// The default view of the open smile design (the view the photos are registered in); zero
        /// while none is open.
        /// </summary>
        public static Matrix4 DefaultView => SmileDesignModel.Instance?.DefaultViewMatrix ?? Matrix4.Zero;

        public static Matrix4 FrontView => Matrix4.Identity;
        public static Matrix4 LeftView => Matrix4.Rotation(Vec3.AxisY, Math.PI / 2);
        public static Matrix4 RightView => Matrix4.Rotation(Vec3.AxisY, -Math.PI / 2);
        public static Matrix4 TopView => Matrix4.Rotation(Vec3.AxisX, Math.PI / 2);
        public static Matrix4 BottomView => Matrix4.Rotation(Vec3.AxisX, -Math.PI / 2);
        public static Matrix4 FrontTopView => Matrix4.Rotation(Vec3.AxisX, Math.PI / 4);
        public static Matrix4 FrontBottomView => Matrix4.Rotation(Vec3.AxisX, -Math.PI / 4);

        // The default view turned about its own axes: left/right about its up axis, top/bottom
        // about its right axis.
        public static Matrix4 DefaultLeftView => Turned(Vec3.AxisY, Math.PI / 2);
        public static Matrix4 DefaultRightView => Turned(Vec3.AxisY, -Math.PI / 2);
        public static Matrix4 DefaultTopView => Turned(Vec3.AxisX, Math.PI / 2);
        public static Matrix4 DefaultFrontTopView => Turned(Vec3.AxisX, Math.PI / 4);
        public static Matrix4 DefaultBottomView => Turned(Vec3.AxisX, -Math.PI / 2);
        public static Matrix4 DefaultFrontBottomView => Turned(Vec3.AxisX, -Math.PI / 4);

        private static Matrix4 Turned(Vec3 viewAxis, double angle) => Matrix4.Rotation(viewAxis, angle) * DefaultView;
    }
}
