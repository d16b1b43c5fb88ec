/*
 * Renders PNG preview images of a nesting and of its reconstructions next to their files on disk.
 * One image of the whole nesting is written beside the material block file. Then, for each
 * reconstruction, existing paths from its file name, its save names and its parts' queue file
 * names are gathered into a set, and a reconstruction preview is written beside each one. The
 * method returns true when the loop finishes; an exception escaping the outer block is reported
 * and gives false.
 */
using DentalBaseDotNet;
using DentalBaseDotNet.Nesting;
using DentalConfig;
using DentalData;
using DentalData.DataTypes;
using DentalData.DocumentSerializer;
using DentalData.RequestObjects;
using DentalGUIHelper;
using DentalHelperLib;
using DentalMaterials;
using DentalMaterials.Enums;
using DentalNesting;
using DentalProcessorControls.NestingControls;
using DentalProcessors;
using DentalProcessors.TransferablePreviewInfo;
using PreformRepairLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls {
    public class NestingDocWriter {
        /// <summary>
        /// Per-path failures inside the image loop are caught and ignored, so one failing path does
        /// not stop the images for the remaining paths or reconstructions.
        /// </summary>
        public static bool WriteNestingDocsToDisk(Nesting nesting) {
            try {
                NestingPreviewNestingViewer nestingPreview = new NestingPreviewNestingViewer();
                nestingPreview.NestingItem = nesting;
                // The image name is the block file name plus ".nested.png". It is rendered at 600
                // by 1200 without the control ever being shown on screen.
                DentalGUIHelper.UIHelper.GenerateImageAlsoUnshown(nestingPreview, nesting.MaterialBlock.FileName + ".nested.png", 600d, 1200d);
                // The check is a substring match on the whole command line, so "/DebugDocWriter"
                // anywhere in it turns on the debug preview windows.
                bool debugWindows = System.Environment.CommandLine.Contains("/DebugDocWriter");
                System.Windows.Window window = null;
                if (debugWindows) {
                    window = new System.Windows.Window();
                    window.SizeToContent = SizeToContent.WidthAndHeight;
                    window.Content = nestingPreview;
                    window.Show();
                }
                foreach (Reconstruction recon in nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile) {
                    // The set is rebuilt for each reconstruction, so a path listed under several
                    // sources gets only one image. For example, if SaveFileNames repeats FileName,
                    // one PNG is written for it.
                    HashSet<string> fileNamesInProject = new HashSet<string>();
                    if (recon.FileName != null && recon.FileName != "" && System.IO.File.Exists(recon.FileName)) {
                        fileNamesInProject.Add(recon.FileName);
                    }
                    foreach (string path in recon.SaveFileNamesInProjectDir) {
                        try {
                            // Null, empty or missing paths are skipped, so images are written only
                            // beside files that exist.
                            if (path == null || path == "" || !System.IO.File.Exists(path))
                                continue;
                        } catch (Exception ex) {
                        }
                        if (!fileNamesInProject.Contains(path))
                        {
                            fileNamesInProject.Add(path);
                        }
                    }
                    foreach (string path in recon.SaveFileNames) {
                        try {
                            if (path == null || path == "" || !System.IO.File.Exists(path))
                                continue;
                        } catch (Exception ex) {
                        }
                        if (!fileNamesInProject.Contains(path))
                        {
                            fileNamesInProject.Add(path);
                        }
                    }
                    // Each part's nesting queue file also gets a preview of the whole
                    // reconstruction, not just of that part.
                    foreach (Reconstruction.Part part in recon.PartsInGlobalCS) {
                        string path = part.NestingQueueFileName;
                        try {
                            if (path == null || path == "" || !System.IO.File.Exists(path))
                                continue;
                        } catch (Exception ex) {
                        }
                        if (!fileNamesInProject.Contains(path))
                        {
                            fileNamesInProject.Add(path);
                        }
                    }
                    // No reconstruction images are written when preform placement was used, or for
                    // Stabilizer and ColliderReconstruction entries.
                    if (fileNamesInProject != null && fileNamesInProject.Count > 0 && !nesting.PreformPlacementUsed && !(recon is DentalNesting.Stabilizer) && !(recon is DentalNesting.ColliderReconstruction))
                    {
                        // This one preview control is reused to render every path of the current
                        // reconstruction.
                        NestingPreviewReconstructionViewer reconPreview = new NestingPreviewReconstructionViewer();
                        reconPreview.Reconstruction = recon;
                        foreach (string path in fileNamesInProject)
                        {
                            try
                            {
                                string destFileName = path + ".nested.png";
                                try
                                {
                                    System.Diagnostics.Trace.WriteLine("NestingContentDocument: Writing image: " + destFileName);
                                    // Any old image is deleted before rendering. If the delete
                                    // fails, rendering is still attempted.
                                    if (System.IO.File.Exists(destFileName))
                                        System.IO.File.Delete(destFileName);
                                }
                                catch (Exception ex)
                                {
                                }
                                DentalGUIHelper.UIHelper.GenerateImageAlsoUnshown(reconPreview, destFileName, 600d, 1200d);
                                if (debugWindows) {
                                    // A new window is opened for each image, and each shows the
                                    // same reconPreview control.
                                    window = new System.Windows.Window();
                                    window.SizeToContent = SizeToContent.WidthAndHeight;
                                    window.Content = reconPreview;
                                    window.Show();
                                }
                            } catch (Exception ex) {
                            }
                        }
                    }
                }
                return true;
            } catch (Exception ex) {
                // The exception is wrapped with the method name before it is passed on; false is
                // the second argument.
                DentalConfig.ErrorReporting.HandleException(new Exception("WriteNestingDocsToDisk failed", ex), false);
                return false;
            }
        }
    }
}
