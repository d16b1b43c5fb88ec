/*
 * Attaches parts loaded from files to the teeth of the current jaw, and cuts loaded 2D images into
 * clipped child images. The add methods share one pattern: guard checks on the part, the
 * processor's applicable teeth and the scene, then target tooth numbers read from the part's
 * "LoadParts_ToothNumber" mesh data. Next comes an optional replace question, then replacement of
 * existing parts, a zoom to the new part and a forced redraw. The LoadMultipleMeshes option and
 * the message string are passed by ref, so one "do it for all" answer and the names of unplaced
 * parts carry across a batch of loaded parts. CurrentSelectedJawTeeth decides which teeth
 * antagonist loading looks at.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DentalProcessorControls
{
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
    {
        /// <summary>
        /// Fills in missing depth (y) values of the image corners and then places the image.
        /// Nothing happens unless both top corners have a non-NaN x. Each corner y that is NaN, or
        /// every corner y when AutodetectDepth is set, is overwritten with yPosition, and
        /// usedYPosition reports whether any was. Example: TopLeft.y NaN, TopRight.y 3,
        /// BottomLeft.y NaN, AutodetectDepth false, yPosition 5 gives TopLeft.y 5, TopRight.y 3,
        /// BottomLeft.y 5, usedYPosition true. The corner points of i are changed in place.
        /// </summary>
        private static void SetPositionOfImage(double yPosition, ProjectFileXML.Image i, ToothPart tim, out bool usedYPosition)
        {
            // Set before the corner check, so a caller sees false when the image has no usable top
            // corners and nothing is positioned.
            usedYPosition = false;

            if (!double.IsNaN(i.TopLeft.x) && !double.IsNaN(i.TopRight.x))
            {
                if (i.AutodetectDepth || double.IsNaN(i.TopLeft.y))
                {
                    i.TopLeft.y = yPosition;
                    usedYPosition = true;
                }

                if (i.AutodetectDepth || double.IsNaN(i.TopRight.y))
                {
                    i.TopRight.y = yPosition;
                    usedYPosition = true;
                }

                if (i.AutodetectDepth || double.IsNaN(i.BottomLeft.y))
                {
                    i.BottomLeft.y = yPosition;
                    usedYPosition = true;
                }

                // BottomLeft may have received a y value above but still hold a NaN or infinite x
                // or z; in that case the image is placed by the two top corners only.
                if (!i.BottomLeft.isNaN_Or_Infinity)
                {
                    Image2DPart.Position2DImageByThreePointsFromTreatmentImage(tim, i.TopLeft, i.TopRight, i.BottomLeft);
                }
                else
                {
                    Image2DPart.Position2DImageByTwoPointsFromTreatmentImage(tim, i.TopLeft, i.TopRight);
                }
            }
        }

        /// <summary>
        /// Clips the selected part from a 2D image.
        /// Use without pre-calculated snapshot of mesh data. 
        /// Used when loading. 
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="jaw">The jaw.</param>
        /// <param name="image2D">The 2D image.</param>
        /// <param name="clicks">The clicks.</param>
        /// <returns>List&lt;Image2DPart&gt;.</returns>
        public static List<Image2DPart> ClipSelectedPartFromImageWhenLoading(Scene scene, Jaw jaw, Image2DPart image2D, List<PolygonSelectionClick> clicks)
        {
            // Fewer than two clicks cannot form a selection outline. Null is returned here and for
            // a missing scene or processor. An empty list means clipping ran but produced nothing
            // or failed.
            if (clicks == null || clicks.Count <= 1)
            {
                return null; // no splines
            }

            if (scene == null)
            {
                return null;
            }

            var ret = new List<Image2DPart>();

            // The hourglass is held for the whole clip and released when the using block ends,
            // including the early return below.
            using (new HourGlassHolder())
            {
                // A null processor returns before PrepareAction, so the
                // PrepareAction/FinalizeAction/Dispose sequence below only runs once a processor
                // exists.
                var lip2DP = Image2DManager.GetLoad2DImageProcessor(jaw, image2D);
                if (lip2DP == null)
                {
                    return null;
                }

                lip2DP.PrepareAction();
                var viewerObjects = new List<ViewerObject>();
                viewerObjects.Add(image2D);

                if (viewerObjects != null && viewerObjects.Count > 0)
                {
                    Dictionary<ViewerObject, List<ViewerObject>> viewerObjectsWithClips = null;
                    try
                    {
                        // The third image axis is used as the cut direction. When it is
                        // degenerate, the direction of the first click's ray is used instead.
                        Vec3 directionRayNormal = image2D.ImageAxesInWorldCoordinateSystem[2];
                        if (directionRayNormal.isNaN_Or_Infinity || directionRayNormal.isZeroVector)
                        {
                            var x = clicks[0];
                            directionRayNormal = x.ClickRay.Direction; // take the normal from the click ray of the first click. 
                        }

                        // The first image axis, with its component along the cut direction removed
                        // and then normalized, gives an in-plane "down" direction. If that axis is
                        // parallel to the cut direction the result is zero or NaN, and any vector
                        // orthogonal to the cut direction is used.
                        Vec3 directionToGoDown = image2D.ImageAxesInWorldCoordinateSystem[0];
                        directionToGoDown = directionToGoDown.GetOrthogonalized(directionRayNormal).GetNormalized();
                        if (directionToGoDown.isNaN_Or_Infinity || directionToGoDown.isZeroVector)
                        {
                            directionToGoDown = directionRayNormal.GetOrthogonalVector();
                        }

                        // Returns, for each input object, the pieces cut out by the click polygon.
                        // The processor's texture coordinate index is passed so the pieces keep
                        // the image's texture mapping.
                        viewerObjectsWithClips = scene.PolygonSelectionCutOutPieces(viewerObjects, clicks, true, lip2DP.TextureCoordIndex, false, false, false, false, directionRayNormal, directionToGoDown);
                    }
                    catch (ArgumentException)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessors.Load2DImageProcessor.SplineException"]);
                    }
                    catch (RetValDotNetException rvex)
                    {
                        if (rvex.RetVal == RetVal.RETVAL_ERR_CANT_INIT_MESH)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessors.Load2DImageProcessor.SplineException"]);
                        }
                        else
                        {
                            ErrorReporting.HandleException(new Exception("ClipSelectedPartFromImageInPolygonSelectionCutOutPieces", rvex));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("ClipSelectedPartFromImageInPolygonSelectionCutOutPieces", ex));
                    }

                    if (viewerObjectsWithClips != null && viewerObjectsWithClips.Count > 0)
                    {
                        foreach (var vo in viewerObjectsWithClips.Keys)
                        {
                            var clippedParts = viewerObjectsWithClips[vo];

                            if (clippedParts.Count > 0)
                            {
                                foreach (var tooth in clippedParts)
                                {
                                    // Read again for every piece, after the previous piece was
                                    // added to ClippedParts, so numbering is 1-based and
                                    // consecutive. With two existing clips, the next two pieces
                                    // are labelled "Clipping 3" and "Clipping 4".
                                    var existingClipCount = image2D.ClippedParts.Count;
                                    // The clipped image takes the source's part type, scene and
                                    // world matrix, and is registered as a child of the source
                                    // with the processor.
                                    var clippedImage = new Image2DPart(image2D.PartType, image2D.Scene);
                                    clippedImage.MatrixToWorld = image2D.MatrixToWorld;
                                    clippedImage.SerializationDisabled = false;

                                    clippedImage.ParentImage = image2D;
                                    lip2DP.addParentChildRelationship(image2D, clippedImage);
                                    // The mesh is reset and a backup stored before the cut piece's
                                    // geometry is put in, then the source's mesh data is applied
                                    // on top.
                                    clippedImage.SetMeshToEmptyNewMesh();
                                    clippedImage.ClearMesh();
                                    clippedImage.Backup_StoreData();
                                    clippedImage.CopyIntoMesh(tooth, false);
                                    clippedImage.SetMeshData_FromMesh(image2D);
                                    clippedImage.FileName = image2D.FileName;
                                    // The cut piece is disposed right after CopyIntoMesh, so it
                                    // must not be used past this point.
                                    tooth.Dispose();

                                    // The clipped image joins every tooth the source image belongs
                                    // to.
                                    foreach (var addTooth in image2D.Teeth)
                                    {
                                        addTooth.AddPart(clippedImage);
                                    }

                                    clippedImage.IsAddedToViewer = true;
                                    clippedImage.SetColorAndOpacityByType();
                                    Image2DManager.SetImageAppearance(clippedImage);
                                    clippedImage.Opacity = 1;

                                    clippedImage.NameOverrideForDisplay = image2D.GetPartDescription() + ": " + ConfigBase.Translation["Clipping"] + " " + (existingClipCount + 1).ToString();
                                    // Reference names link the clip to its source. A source named
                                    // "A" gives "ImageEditCut_A" and root "A".
                                    var referenceName = image2D.GetMeshData_String("ImageEditingReferenceName");
                                    clippedImage.SetMeshData_String("ImageEditingReferenceName", "ImageEditCut_" + referenceName);
                                    clippedImage.SetMeshData_String("ImageEditingReferenceName_Root", referenceName);
                                    // The source's texture is set into slot 0 of the clipped
                                    // image.
                                    clippedImage.SetTexture(0, true, image2D.GetTexture());

                                    // Registered on the source, backed up again now that all
                                    // properties are set, and hidden; callers decide when clips
                                    // become visible.
                                    image2D.ClippedParts.Add(clippedImage);
                                    clippedImage.Backup_StoreData();
                                    clippedImage.Visible = false;

                                    ret.Add(clippedImage);
                                }
                            }
                        }
                    }
                }

                // Runs on every path that got past the processor check, including when clipping
                // threw.
                lip2DP.FinalizeAction();
                lip2DP.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// True only when jaw and processor exist, the processor is an AddRemoveMeshProcessor that
        /// allows running on fewer than all teeth, and the jaw has more teeth than the processor
        /// applies to. The applicable teeth must also not be split over both jaws. Example: 28
        /// teeth in the jaw, 3 applicable, all lower gives true; applicable teeth in both upper and
        /// lower gives false.
        /// </summary>
        public bool SpecialRestrictedTeethInOneJawMode
        {
            get
            {
                if (GetJaw() == null || m_processor == null)
                {
                    return false;
                }
                if (!(m_processor is AddRemoveMeshProcessor))
                {
                    return false;
                }
                if ((m_processor as AddRemoveMeshProcessor).AllowExecuteOnLessThenAllTeethOrMultiDieTeeth == false)
                {
                    return false;
                }
                if (GetJaw().Teeth.Count <= m_processor.ApplicableTeeth.Count)
                {
                    return false;
                }
                if (m_processor.ApplicableTeethLower.Count > 0 && m_processor.ApplicableTeethUpper.Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Chooses the teeth in this order: no jaw gives a new empty list; restricted mode gives
        /// the processor's applicable teeth; AllTeethExceptAntagonistInSameJaw gives all jaw teeth.
        /// Otherwise the selected jaw type decides: both, upper or lower.
        /// </summary>
        public List<Tooth> CurrentSelectedJawTeeth
        {
            get
            {
                var allTeeth = AllTeethExceptAntagonistInSameJaw();

                if (GetJaw() == null)
                {
                    return new List<Tooth>();
                }
                else if (SpecialRestrictedTeethInOneJawMode)
                {
                    return m_processor.ApplicableTeeth;
                }
                else if (allTeeth == true)
                {
                    return GetJaw().Teeth;
                }
                else
                {
                    // A negative SelectedJawTypeIndex means nothing is selected, which is treated
                    // as both jaws.
                    var selectedJaw = JawType.BOTH;
                    if (SelectedJawTypeIndex >= 0)
                    {
                        selectedJaw = SelectedJawType;
                    }
                    if (selectedJaw == JawType.BOTH)
                    {
                        return GetJaw().Teeth;
                    }
                    else if (selectedJaw == JawType.UPPER)
                    {
                        return GetJaw().UpperTeeth;
                    }
                    else
                    {
                        return GetJaw().LowerTeeth;
                    }
                }
            }
        }

        /// <summary>
        /// Scene registration markers are not attached to any tooth; they are only tagged with the
        /// processor, shown and zoomed to. Null or disposed parts, a processor without applicable
        /// teeth and a missing scene return silently; only then is a wrong part type rejected.
        /// </summary>
        private void AddMarkerSceneRegistration(ToothPart part)
        {
            if (part == null)
            {
                return;
            }

            if (part.IsDisposedViewerObject == true)
            {
                return;
            }

            if (m_processor == null || m_processor.ApplicableTeeth.Count == 0)
            {
                return;
            }

            if (GetScene() == null)
            {
                return;
            }

            if (part.PartType != ToothPartType.Marker_SceneRegistration)
            {
                throw new ArgumentException("Only Marker_SceneRegistration allowed! in scene to scene registration");
            }
            part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));
            part.IsAddedToViewer = true;

            // Zooms out until the new part's bounding box is in view, then forces an immediate
            // redraw.
            part.Scene.ZoomOutUntilFullyVisible(part.BoundingBox);

            if (this.GetScene() != null)
            {
                this.GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Places an imported margin on each tooth listed in its mesh data, replacing that tooth's
        /// parts of the same type. Unlike AddAnatomic it only requires vertices, not triangles.
        /// UpdateCorrection runs before any guard, so it is called even when the part is then
        /// ignored.
        /// </summary>
        private void AddImportedMargin(ToothPart part, ref LoadMultipleMeshes loadMultipleMeshesOption, ref string retMessage)
        {
            UpdateCorrection();

            if (part == null)
            {
                return;
            }

            if (part.IsDisposedViewerObject == true)
            {
                return;
            }

            if (part.VertexCount == 0)
            {
                return;
            }

            if (m_processor == null || m_processor.ApplicableTeeth.Count == 0)
            {
                return;
            }

            if (GetScene() == null)
            {
                return;
            }

            // Every listed number must be a valid tooth number. One invalid entry, an empty list
            // or no data makes the whole part be ignored without adding to retMessage.
            var afterInsertionToothNumbers = part.GetMeshData_IntArray("LoadParts_ToothNumber");
            if (afterInsertionToothNumbers == null || afterInsertionToothNumbers.Count < 1 || afterInsertionToothNumbers.Where(n => !Tooth.ValidToothNumber(n)).ToList().Count > 0)
            {
                return;
            }

            // Existing parts of the same type on the target teeth decide whether the replace
            // question is needed.
            var partsToReplace = new List<ToothPart>();
            foreach (var number in afterInsertionToothNumbers)
            {
                var tooth = GetJaw()[number];
                if (tooth != null)
                {
                    partsToReplace.AddRange(tooth.GetAllPartsByType(part.PartType));
                }
            }

            if (partsToReplace.Count > 0)
            {
                var namesToReplace = string.Empty;
                // A part held by several target teeth would otherwise be listed once per tooth.
                partsToReplace = partsToReplace.Distinct().ToList(); // avoid dulplicated names in list
                // Translated names are joined by newlines and the trailing newline characters
                // trimmed, for insertion into the question text.
                partsToReplace.ForEach(p => namesToReplace += ConfigBase.Translation[p.Name] + Environment.NewLine);
                namesToReplace = namesToReplace.TrimEnd(Environment.NewLine.ToCharArray());

                var strings = new List<string> { "AddRemoveMeshReplaceQuestion_Yes", "AddRemoveMeshReplaceQuestion_No" };
                // The dialog is shown only in ask-every-time mode. Answer 0 is Yes and 1 is No,
                // following the order of strings. When the "for all" box comes back checked, the
                // ref option switches to load-all or skip-all, so later parts in the batch are not
                // asked again; an unset result counts as unchecked.
                if (loadMultipleMeshesOption == LoadMultipleMeshes.AskBeforeLoadingOfEverySingleMesh)
                {
                    var opt = new MultiMessageBox.AdditionalOptions();
                    opt.DoItForAllCheckBox = false;
                    var answer = MultiMessageBox.Show(null, ConfigBase.Translation.StringFormat("AddRemoveMeshReplaceQuestion", ConfigBase.Translation[part.PartType.ToString()], namesToReplace), null, strings, options: opt);
                    if (opt.DoItForAllCheckBoxResult.GetValueOrDefault())
                    {
                        loadMultipleMeshesOption = answer == 0 ? LoadMultipleMeshes.LoadAllWithoutFurtherQuestions : LoadMultipleMeshes.SkipAllWithoutFurtherQuestions;
                    }

                    if (answer == 1)
                    {
                        return; // no
                    }
                }
                // Covers a skip-all choice made now or for an earlier part. Load-all falls through
                // to replacement without asking.
                if (loadMultipleMeshesOption == LoadMultipleMeshes.SkipAllWithoutFurtherQuestions)
                {
                    return;
                }
            }

            bool partAddedOrRemoved = false;
            // The same part instance is added to every listed tooth that exists in the jaw, after
            // that tooth's parts of this type are removed.
            foreach (var number in afterInsertionToothNumbers)
            {
                var tooth = GetJaw()[number];
                if (tooth != null)
                {
                    part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));
                    part.IsAddedToViewer = true;

                    // A tooth with neither a valid number nor multidie status ends the method at
                    // once, with no message, zoom or redraw. Teeth handled earlier in the loop
                    // keep the new part.
                    if (!tooth.HasValidToothNumber && !tooth.IsMultidie)
                    {
                        return;
                    }
                    tooth.RemoveParts(part.PartType);
                    tooth.AddPart(part);
                    // AddPart can leave the part without a tooth; that is treated as an error
                    // rather than silently dropped.
                    if (part.Tooth == null)
                    {
                        throw new ToothProcessorException("AddRemoveMeshProcessorControl.AddImportedMargin was called for a part that could not be added to any teeth, part type=" + part.Type.ToString());
                    }
                    partAddedOrRemoved = true;
                }
            }

            // No listed number matched a tooth in the jaw. The part's name, or ToString when the
            // name is empty, is appended to retMessage on its own line, so the caller can report
            // every unplaced part of a batch.
            if (!partAddedOrRemoved)
            {

                var notUsedPartName_ = string.IsNullOrEmpty(part.Name) ? part.ToString() : part.Name;
                if (string.IsNullOrEmpty(retMessage))
                {
                    retMessage = notUsedPartName_;
                }
                else
                {
                    retMessage = retMessage + Environment.NewLine + notUsedPartName_;
                }
                return;
            }

            part.Scene.ZoomOutUntilFullyVisible(part.BoundingBox);

            if (this.GetScene() != null)
            {
                this.GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Same flow as AddImportedMargin, but it requires triangles. It treats Mesh/PreparedTooth
        /// and the ImageEditing_AverageDepthOfAddedPartsControl helper as mutually exclusive.
        /// Loading either side also lists and removes the other side, both in the replace question
        /// and in the actual replacement.
        /// </summary>
        private void AddAnatomic(ToothPart part, ref LoadMultipleMeshes loadMultipleMeshesOption, ref string retMessage)
        {
            UpdateCorrection();

            if (part == null)
            {
                return;
            }

            if (part.IsDisposedViewerObject == true)
            {
                return;
            }

            if (part.TriangleCount == 0)
            {
                return;
            }

            if (m_processor == null || m_processor.ApplicableTeeth.Count == 0)
            {
                return;
            }

            if (GetScene() == null)
            {
                return;
            }

            // As for margins, one invalid or missing tooth number makes the whole part be ignored
            // silently.
            var afterInsertionToothNumbers = part.GetMeshData_IntArray("LoadParts_ToothNumber");
            if (afterInsertionToothNumbers == null || afterInsertionToothNumbers.Count < 1 || afterInsertionToothNumbers.Where(n => !Tooth.ValidToothNumber(n)).ToList().Count > 0)
            {
                return;
            }

            var partsToReplace = new List<ToothPart>();
            foreach (var number in afterInsertionToothNumbers)
            {
                var tooth = GetJaw()[number];
                if (tooth != null)
                {
                    partsToReplace.AddRange(tooth.GetAllPartsByType(part.PartType));
                    if (part.PartType == ToothPartType.Mesh || part.PartType == ToothPartType.PreparedTooth)
                    {
                        // remove ImageEditing_AverageDepthOfAddedPartsControl helper part when loading PreparedTooth or Mesh over
                        partsToReplace.AddRange(tooth.GetAllPartsByType(ToothPartType.ImageEditing_AverageDepthOfAddedPartsControl));
                    }
                    else if (part.PartType == ToothPartType.ImageEditing_AverageDepthOfAddedPartsControl)
                    {
                        // Loading the helper part replaces any Mesh or PreparedTooth on the same
                        // tooth, so both kinds never coexist there.
                        partsToReplace.AddRange(tooth.GetAllPartsByType(new ToothPartTypeCollection(new[] { ToothPartType.Mesh, ToothPartType.PreparedTooth })));
                    }
                }
            }

            if (partsToReplace.Count > 0)
            {
                var namesToReplace = string.Empty;
                partsToReplace = partsToReplace.Distinct().ToList(); // avoid dulplicated names in list
                partsToReplace.ForEach(p => namesToReplace += ConfigBase.Translation[p.Name] + Environment.NewLine);
                namesToReplace = namesToReplace.TrimEnd(Environment.NewLine.ToCharArray());

                var strings = new List<string> { "AddRemoveMeshReplaceQuestion_Yes", "AddRemoveMeshReplaceQuestion_No" };
                if (loadMultipleMeshesOption == LoadMultipleMeshes.AskBeforeLoadingOfEverySingleMesh)
                {
                    var opt = new MultiMessageBox.AdditionalOptions();
                    opt.DoItForAllCheckBox = false;
                    var answer = MultiMessageBox.Show(null, ConfigBase.Translation.StringFormat("AddRemoveMeshReplaceQuestion", ConfigBase.Translation[part.PartType.ToString()], namesToReplace), null, strings, options: opt);
                    if (opt.DoItForAllCheckBoxResult.GetValueOrDefault())
                    {
                        loadMultipleMeshesOption = answer == 0 ? LoadMultipleMeshes.LoadAllWithoutFurtherQuestions : LoadMultipleMeshes.SkipAllWithoutFurtherQuestions;
                    }

                    if (answer == 1)
                    {
                        return; // no
                    }
                }
                if (loadMultipleMeshesOption == LoadMultipleMeshes.SkipAllWithoutFurtherQuestions)
                {
                    return;
                }
            }

            bool partAddedOrRemoved = false;
            foreach (var number in afterInsertionToothNumbers)
            {
                var tooth = GetJaw()[number];
                if (tooth != null)
                {
                    part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));
                    part.IsAddedToViewer = true;

                    // Ends the method without zoom, redraw or message; teeth already handled keep
                    // the new part.
                    if (!tooth.HasValidToothNumber && !tooth.IsMultidie)
                    {
                        return;
                    }
                    // Removal happens before AddPart so the tooth never holds the old and new part
                    // of the same type at once.
                    tooth.RemoveParts(part.PartType);
                    if (part.PartType == ToothPartType.Mesh || part.PartType == ToothPartType.PreparedTooth)
                    {
                        // remove ImageEditing_AverageDepthOfAddedPartsControl helper part when loading PreparedTooth or Mesh
                        tooth.RemoveParts(ToothPartType.ImageEditing_AverageDepthOfAddedPartsControl);
                    }
                    else if (part.PartType == ToothPartType.ImageEditing_AverageDepthOfAddedPartsControl)
                    {
                        tooth.RemoveParts(new ToothPartTypeCollection(new[] { ToothPartType.Mesh, ToothPartType.PreparedTooth }));
                    }

                    tooth.AddPart(part);
                    if (part.Tooth == null)
                    {
                        throw new ToothProcessorException("AddRemoveMeshProcessorControl.AddAnatomic was called for a part that could not be added to any teeth, part type=" + part.Type.ToString());
                    }
                    partAddedOrRemoved = true;
                }
            }

            // The unplaced part is reported in retMessage exactly as in AddImportedMargin.
            if (!partAddedOrRemoved)
            {
                var notUsedPartName_ = string.IsNullOrEmpty(part.Name) ? part.ToString() : part.Name;
                if (string.IsNullOrEmpty(retMessage))
                {
                    retMessage = notUsedPartName_;
                }
                else
                {
                    retMessage = retMessage + Environment.NewLine + notUsedPartName_;
                }
                return;
            }

            part.Scene.ZoomOutUntilFullyVisible(part.BoundingBox);

            if (this.GetScene() != null)
            {
                this.GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Attaches an antagonist mesh to the teeth facing the currently selected teeth. Selected
        /// teeth without a valid number or multidie status are skipped, as are
        /// PartlyUnrecognizedTooth teeth. affectedTeeth makes each facing tooth lose its old parts
        /// of this type only once, even when several selected teeth share it.
        /// </summary>
        private void AddAntagonist(ToothPart part)
        {
            UpdateCorrection();

            if (part == null)
            {
                return;
            }

            if (part.IsDisposedViewerObject == true)
            {
                return;
            }

            if (part.TriangleCount == 0)
            {
                return;
            }

            if (m_processor == null || m_processor.ApplicableTeeth.Count == 0)
            {
                return;
            }

            if (GetScene() == null)
            {
                return;
            }

            part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));

            part.IsAddedToViewer = true;

            var affectedTeeth = new List<Tooth>();
            foreach (var number in CurrentSelectedJawTeeth)
            {
                if (number.HasValidToothNumber || number.IsMultidie)
                {
                    if (number.ReconstructionType != ReconstructionType.PartlyUnrecognizedTooth)
                    {
                        var antagonists = GetJaw().AntagonistsOf(number);
                        bool partFound = false;
                        foreach (var tooth in antagonists)
                        {
                            if (tooth.HasValidToothNumber || number.IsMultidie)
                            {
                                if (!affectedTeeth.Contains(tooth))
                                {
                                    if (tooth.GetAllPartsByType(part.PartType).Count > 0)
                                    {
                                        partFound = true;
                                    }

                                    // Each removed part is announced through OnRemovePart before
                                    // it is taken off the tooth.
                                    foreach (var pToRemove in tooth.GetAllPartsByType(part.PartType))
                                    {
                                        this.OnRemovePart(pToRemove);
                                        tooth.RemovePart(pToRemove);
                                    }

                                    affectedTeeth.Add(tooth);
                                    // Guards against adding the same part twice when it is already
                                    // held by this tooth.
                                    if (!tooth.IsPart(part))
                                    {
                                        tooth.AddPart(part);
                                    }
                                    partFound = true;
                                }
                            }
                        }

                        // No facing tooth took the part here, so the tooth at the mirrored number
                        // in the opposite jaw is used. It is created as a PartlyUnrecognizedTooth
                        // when missing, recorded in addedTeeth, added to the jaw and offered to
                        // the processor. Its Mesh parts are removed before the part is added.
                        if (!partFound && !number.IsMultidie)
                        {
                            var newTooth1 = number.ToothNumberInAntagonistJaw;
                            var newTooth = GetJaw()[newTooth1];
                            if (newTooth == null)
                            {
                                newTooth = new Tooth(newTooth1);
                                newTooth.ReconstructionType = ReconstructionType.PartlyUnrecognizedTooth;
                                affectedTeeth.Add(newTooth);
                                addedTeeth.Add(newTooth);
                                GetJaw().AddTooth(newTooth);
                                m_processor.AddPossiblyApplicableTooth(newTooth);
                            }
                            newTooth.RemoveParts(ToothPartType.Mesh); // remove possible existing mesh part
                            newTooth.AddPart(part);
                        }
                        // After either path the part must belong to a tooth; otherwise the load is
                        // reported as an error.
                        if (part.Tooth == null)
                        {
                            throw new ToothProcessorException("AddRemoveMeshProcessorControl.AddAntagonist was called for a part that could not be added to any teeth, part type=" + part.Type.ToString());
                        }

                        // The part's occlusal axis is set opposite to the facing tooth's margin
                        // line axis, taken from the CenterPointLine or else the FeatherEdgeLine.
                        // An axis of (0,0,1) gives (0,0,-1). When several facing teeth have a
                        // finite axis, the last one processed wins.
                        foreach (var antagonist in part.Tooth.Jaw.AntagonistsOf(part.Tooth))
                        {
                            var antagonistMarginLine = antagonist[ToothPartType.CenterPointLine];
                            if (antagonistMarginLine == null)
                            {
                                antagonistMarginLine = antagonist[ToothPartType.FeatherEdgeLine];
                            }
                            if (antagonistMarginLine != null)
                            {
                                if (!antagonistMarginLine.AxisOcclusal.isNaN_Or_Infinity)
                                {
                                    // opposite direction of the antagonist's occlusal axis
                                    part.AxisOcclusal = -antagonistMarginLine.AxisOcclusal;
                                }
                            }
                        }
                    }
                }
            }

            // Zooms to the antagonist, refreshes the tab state by calling the selection handler
            // directly, and redraws.
            part.Scene.ZoomOutUntilFullyVisible(part.BoundingBox);

            tab_SelectionChanged(null, null);

            if (this.GetScene() != null)
            {
                this.GetScene().EnforceDrawNow();
            }

            // Notifies bindings, since the newly attached part can change which part to modify is
            // valid.
            RaisePropertyChanged("IsPartToModifyCurrentlySelectedValid");
        }

        /// <summary>
        /// Convenience overload for a single part. It starts from ask-every-time mode and an empty
        /// message, and drops the message and option changes after the call.
        /// </summary>
        private void AddSituOrGingiva(ToothPart part, JawType jawType, bool removeOldParts = true, bool placePartPerTooth = false, bool detectWelnodorSTLFeatures = true)
        {
            var loadMultipleMeshesOption = LoadMultipleMeshes.AskBeforeLoadingOfEverySingleMesh;
            string retMessage = string.Empty;
            AddSituOrGingiva(ref loadMultipleMeshesOption, ref retMessage, part, jawType, removeOldParts, placePartPerTooth, true);
        }
    }
}
