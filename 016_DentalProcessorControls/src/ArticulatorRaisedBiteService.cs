namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalProcessors.Models.Interface;
    using welnodor.Maintenance;

    /// <summary>
    /// The raised bite of a jaw: where the articulator finds the jaws intersecting, the moving jaw is raised (translated
    /// along the articulator's vertical axis) out of the other. Each raised part keeps the translation it got, so that the
    /// raise can be told and reverted later.
    /// </summary>
    public class ArticulatorRaisedBiteService : IArticulatorRaisedBiteService
    {
        /// <summary>
        /// The mesh data key under which a raised part keeps its raise.
        /// </summary>
        public const string RaisedBiteMatrixKey = "ArticulatorRaisedBiteMatrix";

        private readonly Jaw _jaw;
        private readonly Scene _scene;

        public ArticulatorRaisedBiteService(Jaw jaw, Scene scene)
        {
            _jaw = jaw;
            _scene = scene;
        }

        private List<ToothPart> RaisedParts => _jaw?.AllParts.Where(p => p.GetMeshData_Matrix4(RaisedBiteMatrixKey).HasValue).ToList() ?? new List<ToothPart>();

        /// <summary>
        /// Raises the moving jaw (the lower one when the articulator moves it, else the upper one) by the depth the jaws
        /// intersect. Nothing is raised when a raise is applied already or the jaws do not intersect, or when the user
        /// declines (unless forceDontAsk). True when the bite was raised.
        /// </summary>
        public bool ApplyRaisedBite(IArticulatorProcessor proc, bool forceDontAsk)
        {
            if (proc == null || _jaw == null || IsRaisedBiteApplied() || !(proc.JawGap < 0d))
            {
                return false;
            }
            if (!forceDontAsk && !UserAgrees(ConfigBase.Translation.StringFormat("Articulator.RaiseBiteQuestion", Math.Round(-proc.JawGap, 3)), "Articulator.RaiseBiteQuestion.Title"))
            {
                return false;
            }
            bool moveLowerJaw = proc.IsMoveLowerJawByDefault();
            Matrix4 raise = Matrix4.Translation(Vec3.AxisZ * (moveLowerJaw ? proc.JawGap : -proc.JawGap));
            foreach (ToothPart part in _jaw.AllParts.Where(p => p.IsUpper == !moveLowerJaw && !IsToothPartIgnoredInArticulatorRaisedBite(p)))
            {
                part.MatrixToWorld *= raise;
                part.SetMeshData_Matrix4(RaisedBiteMatrixKey, raise);
            }
            AddSessionEventAndStatistic("ArticulatorRaisedBiteApplied");
            _scene?.EnforceDrawNow();
            return true;
        }

        public bool IsRaisedBiteApplied()
        {
            return RaisedParts.Count > 0;
        }

        /// <summary>
        /// Parts outside the jaw (and none at all) are not moved by a raised bite.
        /// </summary>
        public bool IsToothPartIgnoredInArticulatorRaisedBite(ToothPart tp)
        {
            return tp == null || _jaw == null || !_jaw.AllParts.Contains(tp);
        }

        /// <summary>
        /// Reverts a raised bite and clears the articulator results made on it, after asking the user by default.
        /// </summary>
        public void RevertRaisedBiteAndClearArticulatorResultsOnDemand(bool transformView, bool askUser = true)
        {
            if (!IsRaisedBiteApplied())
            {
                return;
            }
            if (askUser && !UserAgrees(ConfigBase.Translation["Articulator.RevertRaisedBiteQuestion"], "Articulator.RevertRaisedBiteQuestion.Title"))
            {
                return;
            }
            RevertRaisedBite(transformView);
            _jaw.ClearArticulatorResults();
        }

        /// <summary>
        /// Moves the raised parts back (model builder results stay raised with ignoreModelBuilderResults); with transformView
        /// the scene is redrawn at once.
        /// </summary>
        public void RevertRaisedBite(bool transformView = false, bool ignoreModelBuilderResults = false)
        {
            foreach (ToothPart part in RaisedParts)
            {
                if (ignoreModelBuilderResults && ToothPartTypeCollection.ModelBuilderResults.Contains(part.PartType))
                {
                    continue;
                }
                part.MatrixToWorld *= part.GetMeshData_Matrix4(RaisedBiteMatrixKey).Value.Inverse();
                part.SetMeshData_Matrix4(RaisedBiteMatrixKey, null);
            }
            if (transformView)
            {
                _scene?.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Asks the user a yes/no question; true on yes.
        /// </summary>
        private static bool UserAgrees(string question, string titleKeyword)
        {
            return SolverenMessageBox.Show(question, ConfigBase.Translation[titleKeyword], MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Records the event in the session log and in the usage statistics.
        /// </summary>
        public void AddSessionEventAndStatistic(string eventName)
        {
            ErrorReporting.AddSessionEvent(eventName);
            SolverenAppInfo.StatisticsLogUsage(eventName);
        }
    }
}
