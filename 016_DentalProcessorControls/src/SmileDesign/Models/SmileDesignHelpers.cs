using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.ProportionGuideLibrary;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The helpers of the open smile design (planes, smile curves, proportion guides) and the lip
    /// curves of the smile photo and of the face scan. New helpers are placed in the default view's
    /// orientation and join the jaw's parts and the scene; a deleted helper leaves both.
    /// </summary>
    public class SmileDesignHelpers
    {
        private readonly SmileDesignModel _model;

        public SmileDesignHelpers(SmileDesignModel model)
        {
            _model = model;
        }

        public List<Helper> All => _model.Jaw.AllPartsOfType(ToothPartType.Helper).OfType<Helper>().ToList();

        /// <summary>
        /// The lip curve drawn on the smile photo; null for none.
        /// </summary>
        public HelperLipCurve LipCurve => _model.SmileImage?.ClippedParts.OfType<HelperLipCurve>().FirstOrDefault();

        /// <summary>
        /// The lip curve drawn on the face scan; null for none.
        /// </summary>
        public HelperLipCurve LipCurveFaceScan => _model.FaceScan?.ChildObjects.OfType<HelperLipCurve>().FirstOrDefault();

        public void ForEach(Action<Helper> action) => All.ForEach(action);

        public HelperCurve AddLowerSmileCurve(Vec3 location, double width, double height, double widthMax)
        {
            return Add(new HelperCurve(_model.Scene, location, Orientation, width, height, null, Delete) { WidthMax = widthMax });
        }

        public HelperProportionGuide AddProportionGuide(Vec3 location, ProportionGuide proportionGuide)
        {
            return Add(new HelperProportionGuide(proportionGuide, _model.Scene, location, Orientation, Delete, SyncOrientation));
        }

        public HelperPlaneHorizontal AddPlaneHorizontal(Vec3 location)
        {
            return Add(new HelperPlaneHorizontal(_model.Scene, location, Orientation, Delete, SyncOrientation));
        }

        public HelperPlaneVertical AddPlaneVertical(Vec3 location)
        {
            return Add(new HelperPlaneVertical(_model.Scene, location, Orientation, Delete, SyncOrientation));
        }

        /// <summary>
        /// The rotation of the default view; helpers lie in its plane.
        /// </summary>
        private Matrix4 Orientation => _model.DefaultViewMatrix.isZero ? Matrix4.Identity : _model.DefaultViewMatrix.Inverse().GetRotationMatrix3();

        private T Add<T>(T helper) where T : Helper
        {
            _model.Jaw.AllParts.Add(helper);
            return helper;
        }

        private void Delete(Helper helper)
        {
            _model.Jaw.AllParts.Remove(helper);
            _model.Scene.RemoveObject(helper);
        }

        /// <summary>
        /// A turned plane turns the other planes along, so they stay square to each other.
        /// </summary>
        private void SyncOrientation(Helper helper, Matrix4 orientationRelative)
        {
            foreach (Helper other in All.Where(h => h is HelperPlaneHorizontal || h is HelperPlaneVertical))
                other.SyncOrientation(helper, orientationRelative);
        }
    }
}
