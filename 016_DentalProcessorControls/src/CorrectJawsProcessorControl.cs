namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalHelperLib;
    using DentalProcessors;

    /// <summary>
    /// The correction of the jaws' place in the articulator: the user moves the jaws (with the host's freeforming) while the
    /// articulator and its helper planes show; accept keeps the new place, reject puts the jaws back.
    /// </summary>
    public class CorrectJawsProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        private readonly Scene _scene;
        private readonly ArticulatorProcessor _processor;
        private readonly Dictionary<ToothPart, Matrix4> _matricesBefore = new Dictionary<ToothPart, Matrix4>();
        private ArticulatorPlanesTool _planesTool;
        private bool _planesToolCreatedHere;

        public CorrectJawsProcessorControl(Scene scene, ArticulatorProcessor processor, bool? showArticulator)
        {
            _scene = scene;
            _processor = processor;
            Processor = processor;
            if (showArticulator.HasValue)
            {
                processor.setShowArticulatorMeshes(showArticulator.Value);
            }
            foreach (ToothPart part in processor.GetJaw()?.AllParts ?? new List<ToothPart>())
            {
                _matricesBefore[part] = part.MatrixToWorld;
                SaveTransparencyAndMouseColliderFlag(part, false);
            }
            var accept = new Button { Content = ConfigBase.Translation["Accept"] };
            accept.Click += (s, e) =>
            {
                Accept();
                Window.GetWindow(this)?.Close();
            };
            var reject = new Button { Content = ConfigBase.Translation["Reject"] };
            reject.Click += (s, e) =>
            {
                Reject();
                Window.GetWindow(this)?.Close();
            };
            var panel = new StackPanel();
            panel.Children.Add(accept);
            panel.Children.Add(reject);
            Content = panel;
        }

        /// <summary>
        /// Called with helper planes this control made itself, so that the articulator control takes them over.
        /// </summary>
        public Action<ArticulatorPlanesTool> OnArticulatorPlanesToolGeneration { get; set; }

        public bool IsAccepted { get; private set; }

        public bool IsRejected { get; private set; }

        /// <summary>
        /// Shows the helper planes: those given, or new ones from the jaw's stored planes (handed to the articulator control).
        /// </summary>
        public void InitArticulatorPlanes(ArticulatorPlanesTool articulatorPlanesTool)
        {
            _planesTool = articulatorPlanesTool;
            if (_planesTool == null)
            {
                _planesTool = ArticulatorPlanesTool.CreateFromMeshData(GetJaw(), _scene);
                _planesToolCreatedHere = _planesTool != null;
                if (_planesToolCreatedHere)
                {
                    OnArticulatorPlanesToolGeneration?.Invoke(_planesTool);
                }
            }
            _planesTool?.CreateAllPlanes(GetJaw().AllParts);
        }

        /// <summary>
        /// Ends the moving of the jaws: the parts take mouse hits as before.
        /// </summary>
        public void ResetFreeforming()
        {
            RestoreTransparencyAndMouseColliderFlag();
        }

        /// <summary>
        /// Removes the helper planes shown for the correction.
        /// </summary>
        public void RemoveArticulationPlane()
        {
            _planesTool?.DeleteAllPlanes();
            _scene?.EnforceDrawNow();
        }

        public override bool Accept()
        {
            IsAccepted = true;
            IsRejected = false;
            GetJaw().HasArticulatorOrientation = true;
            return true;
        }

        public override bool Reject()
        {
            IsRejected = true;
            IsAccepted = false;
            foreach (KeyValuePair<ToothPart, Matrix4> entry in _matricesBefore)
            {
                entry.Key.MatrixToWorld = entry.Value;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _matricesBefore.Clear();
                _planesTool = null;
                // The processor is the articulator control's: it stays.
                base.Processor = null;
            }
            base.Dispose(disposing);
        }
    }
}
