/*
 * Builds one editable helper object in the scene from a serializable description, with the vectors
 * it needs resolved through the scheme. InputSetOptions holds alternative input sets. Each set
 * maps target names to vectors, and each vector is the sum of elements such as view-plane offsets,
 * the mouth center or reference points. Perform uses the first set whose vectors all resolve
 * without NaN. It then picks a helper kind by the Type string and builds that helper at the
 * projected "origin" vector. Finally it adds the helper to the scheme and calls StepDone, even
 * when no helper was built.
 */
using DentalBaseDotNet;
using DentalData.SmileDesign.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace DentalProcessorControls.SmileDesign
{
     [Serializable]
    public class HelperPlacement : HelperPlacementScheme.PlacementElement
    {
        /// <summary>
        /// One alternative set of named input vectors; it is used only if every vector in it
        /// resolves.
        /// </summary>
        public class InputSet
        {
            [XmlArray("InputSetVectors")]
            public List<InputVector> InputSetVectors;
            /// <summary>
            /// Returns null as soon as any vector is NaN, which discards the whole set so the
            /// caller moves on to the next option. An empty list gives an empty, non-null
            /// dictionary, which is accepted but has no "origin". If two entries share a Target,
            /// the later one overwrites the earlier.
            /// </summary>
            public Dictionary<string, Vec3> GetInputVectors(HelperPlacementScheme scheme)
            {
                Dictionary<string, Vec3> vectors = new Dictionary<string, Vec3>();
                foreach (InputVector input in InputSetVectors)
                {
                    Vec3 vector = input.GetVector(scheme);
                    if (vector.isNaN)
                        return null;
                    vectors[input.Target] = vector;
                }
                return vectors;
            }
            /// <summary>
            /// A named vector, built by adding up its Sum elements and stored under Target.
            /// </summary>
            public class InputVector
            {
                [XmlArray("Sum")]
                [XmlArrayItem(typeof(ReferencePoint))]
                [XmlArrayItem(typeof(ReferencePointsCenter))]
                [XmlArrayItem(typeof(ViewVector))]
                [XmlArrayItem(typeof(MouthCenter))]
                public List<SumElement> Sum;
                public string Target;
                /// <summary>
                /// Starts from zero and adds each element in order. Any NaN element makes the whole
                /// vector NaN. For example, a ViewVector with x=2, y=0 plus a MouthCenter gives the
                /// mouth center moved two units along the view's right axis. An empty Sum gives the
                /// zero vector.
                /// </summary>
                public Vec3 GetVector(HelperPlacementScheme scheme)
                {
                    Vec3 result = Vec3.Zero;
                    foreach (SumElement element in Sum)
                    {
                        Vec3 add = element.GetVector(scheme);
                        if (add.isNaN) return Vec3.NaN;
                        result += add;
                    }
                    return result;
                }
                public abstract class SumElement { 
                    public abstract bool IsElementPresent(HelperPlacementScheme scheme);
                    public abstract Vec3 GetVector(HelperPlacementScheme scheme);
                }
                /// <summary>
                /// An offset in the current view plane: x is along the view's right axis and y
                /// along its up axis. For example, x=0.5, y=-1 gives half a unit right and one unit
                /// down on screen.
                /// </summary>
                public class ViewVector : SumElement
                {
                    [XmlAttribute]
                    public double x, y;
                    public override bool IsElementPresent(HelperPlacementScheme scheme)
                    {
                        return true;
                    }
                    public override Vec3 GetVector(HelperPlacementScheme scheme)
                    {
                        var dataScene = scheme.GetScene();
                        return dataScene.ViewAxisRight * x + dataScene.ViewAxisUp * y;
                    }
                }
                public class MouthCenter : SumElement
                {
                    public override bool IsElementPresent(HelperPlacementScheme scheme)
                    {
                        return scheme.IsMouthPresent();
                    }
                    /// <summary>
                    /// Returns NaN when the scheme reports no mouth, so any set that uses this
                    /// element is rejected.
                    /// </summary>
                    public override Vec3 GetVector(HelperPlacementScheme scheme)
                    {
                        if (IsElementPresent(scheme))
                            return scheme.GetMouthCenter();
                        else return Vec3.NaN;
                    }
                }
                public class ReferencePointsCenter : SumElement
                {
                    public override bool IsElementPresent(HelperPlacementScheme scheme)
                    {
                        return false;
                    }
                    /// <summary>
                    /// Whatever the scheme returns is added as is; a NaN result rejects the
                    /// enclosing set.
                    /// </summary>
                    public override Vec3 GetVector(HelperPlacementScheme scheme)
                    {
                        return scheme.GetReferencePointsAvg();
                    }
                }
                public class ReferencePoint : SumElement
                {
                    [XmlAttribute]
                    public string name;
                    public override bool IsElementPresent(HelperPlacementScheme scheme)
                    {
                        return false;
                    }
                    /// <summary>
                    /// Looks up the point by name in the scheme; a NaN result rejects the enclosing
                    /// set.
                    /// </summary>
                    public override Vec3 GetVector(HelperPlacementScheme scheme)
                    {
                        return scheme.GetReferencePoint(name);
                    }
                }
            }
        }
        /// <summary>
        /// Selects which helper Perform builds. A value that matches no case builds nothing, but
        /// the step still completes.
        /// </summary>
        public string Type;
        /// <summary>
        /// Options in priority order; the first one that fully resolves wins.
        /// </summary>
        [XmlArray("InputSetOptions")]
        public List<InputSet> InputSetOptions;
        public override void Perform(HelperPlacementScheme scheme)
        {
            var dataScene = scheme.GetScene();
            // Null when no option resolves; every case below then skips building a helper.
            var vectors = GetInputVectors(scheme);
            switch(Type)
            {
                case "HelperPlaneHorizontal":
                    if (vectors != null && vectors.ContainsKey("origin"))
                    {
                        // The origin is projected to helper depth before the helper is placed.
                        HelperPlaneHorizontal horizPlaneHelper = new HelperPlaneHorizontal(dataScene, scheme.ProjectToHelperDepth(vectors["origin"]), 
                            scheme.GetOrientation(), scheme.GetHelperDeleted(), scheme.GetSyncOrientation());
                        horizPlaneHelper.Editable = true;
                        // Direction is optional. When present it is projected the same way and
                        // sets the rotation handle.
                        if(vectors.ContainsKey("direction"))
                            horizPlaneHelper.RotationControl = scheme.ProjectToHelperDepth(vectors["direction"]);
                        scheme.AddHelper(horizPlaneHelper);
                    }
                    break;
                case "HelperPlaneVertical":
                    if (vectors != null && vectors.ContainsKey("origin"))
                    {
                        HelperPlaneVertical vertPlaneHelper = new HelperPlaneVertical(dataScene, scheme.ProjectToHelperDepth(vectors["origin"]), 
                            scheme.GetOrientation(), scheme.GetHelperDeleted(), scheme.GetSyncOrientation());
                        vertPlaneHelper.Editable = true;
                        if (vectors.ContainsKey("direction"))
                            vertPlaneHelper.RotationControl = scheme.ProjectToHelperDepth(vectors["direction"]);
                        scheme.AddHelper(vertPlaneHelper);
                    }
                    break;
                case "SmileCurveTop":
                    if (vectors != null && vectors.ContainsKey("origin"))
                    {
                        // The orientation is turned half a turn about Z. Width is at least 1.
                        // Height is the negated y, capped at -0.1: y=3 gives -3, while y=0 or y=-2
                        // gives -0.1.
                        var smileDimensions = scheme.GetSmileDimensions(true);
                        var helper = new HelperCurve(dataScene, scheme.ProjectToHelperDepth(vectors["origin"]), scheme.GetOrientation() *
                            Matrix4.Rotation(Vec3.AxisZ, Math.PI), Math.Max(smileDimensions.x, 1), Math.Min(-smileDimensions.y, -0.1),
                            null, scheme.GetHelperDeleted());
                        helper.Editable = true;
                        scheme.AddHelper(helper);
                    }
                    break;
                case "SmileCurveBottom":
                    if (vectors != null && vectors.ContainsKey("origin"))
                    {
                        // Unlike the top curve, y is not negated here: y=-3 gives -3, while y=3
                        // gives -0.1. Width is again at least 1.
                        var smileDimensions = scheme.GetSmileDimensions(false);
                        var helper = new HelperCurve(dataScene, scheme.ProjectToHelperDepth(vectors["origin"]), scheme.GetOrientation(),
                            Math.Max(smileDimensions.x, 1), Math.Min(smileDimensions.y, -0.1), null, scheme.GetHelperDeleted());
                        helper.Editable = true;
                        scheme.AddHelper(helper);
                    }
                    break;
                case "HelperProportionGuide":
                    if (vectors != null && vectors.ContainsKey("origin"))
                    {
                        // Built from the scheme's proportion guide, with the same projected origin
                        // and orientation as the plane helpers.
                        var helper = new HelperProportionGuide(scheme.GetProportionGuide(), dataScene, scheme.ProjectToHelperDepth(vectors["origin"]), scheme.GetOrientation(), scheme.GetHelperDeleted(), scheme.GetSyncOrientation());
                        helper.Editable = true;
                        scheme.AddHelper(helper);
                    }
                    break;
            }
            // Runs on every path, so the scheme advances even when no helper was added.
            scheme.StepDone();
        }
        /// <summary>
        /// Perform keeps no state on this object, so there is nothing here to undo.
        /// </summary>
        public override void Cancel() { 
        }
        /// <summary>
        /// Tries the sets in list order and returns the first non-null result. It returns null when
        /// the list is empty or no set resolves.
        /// </summary>
        public Dictionary<string, Vec3> GetInputVectors(HelperPlacementScheme scheme) { 
            foreach(InputSet set in InputSetOptions)
            {
                var vectors = set.GetInputVectors(scheme);
                if (vectors != null)
                    return vectors;
            }
            return null;
        }
    }
}
