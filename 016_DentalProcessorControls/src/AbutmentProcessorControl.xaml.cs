/*
 * Chooses a default abutment design from the shared design library and loads every design the
 * library names, skipping any that fail to load. It also adds designs that arrive later, passes
 * undo preparation and undo on to the processor, and checks whether a tooth is one the processor
 * applies to. HandleNoAbutmentDesignsDefined looks for a default in a fixed order: the last used
 * design, then the configured default, then the first name the library can resolve. When it has to
 * fall back, it writes the chosen name back to the settings and shows a warning. When no design is
 * usable, it reports an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using static DentalData.AbutmentDesign;
using ListBox = System.Windows.Controls.ListBox;

namespace DentalProcessorControls
{
    public partial class AbutmentProcessorControl : DentalHelperLib.IProcessorControl, DentalProcessors.IAngleEditToothPartCreator, DentalConfig.IUserControlRegistrationObserver, Abutment.IAbutmentV2SliderHandler
    {
        public List<AbutmentDesign> HandleNoAbutmentDesignsDefined()
        {
            // Initialization runs only while the singleton is still null. Instance is read again
            // on the next line and may still be null, which the checks below handle.
            if (AbutmentDesignLibrary.Instance == null)
            {
                AbutmentDesignLibrary.InitializeOnce();
            }
            var instance = AbutmentDesignLibrary.Instance;
            AbutmentDesign defaultDesign = null;

            // Because DesignNames is accessed null-conditionally, a null names list and an empty
            // one both lead to the error branch.
            if (instance != null && instance.DesignNames?.Count > 0)
            {
                if (ApplicationSettings.LastUsedAbutmentDesign != null)
                {
                    // Prefer the last used design if it exists within the loaded abutment design names.
                    var lastUsedMatch = instance.GetDefaultEntryByName(ApplicationSettings.LastUsedAbutmentDesign);
                    if (lastUsedMatch != null)
                    {
                        defaultDesign = lastUsedMatch;
                    }
                }

                // Reached when no last used name is stored or that name matched nothing in the
                // library.
                if (defaultDesign == null)
                {
                    // Check if AbutmentV2DesignLibraryDefault actually exists within loaded abutment design names.
                    var settingsMatch = instance.GetDefaultEntryByName(ApplicationSettings.AbutmentV2DesignLibraryDefault);
                    if (settingsMatch != null)
                    {
                        defaultDesign = settingsMatch;
                    }
                }

                if (defaultDesign == null) // the configured / last used default could not be matched within the library. 
                {
                    // Takes the first name, in library order, that GetDefaultEntryByName resolves.
                    // For example, with names A, B and C, where A resolves to null and B to an
                    // entry, B is chosen and the loop stops.
                    foreach (var designName in AbutmentDesignLibrary.Instance.DesignNames)
                    {
                        defaultDesign = instance.GetDefaultEntryByName(designName);
                        if (defaultDesign != null)
                        {
                            break;
                        }
                    }

                    if (defaultDesign != null)
                    {
                        // The session event records both the configured name and its replacement,
                        // so the mismatch can be traced later.
                        ErrorReporting.AddSessionEvent($"WarningAbutmentDesignLibraryDefaultNotFound(AbutmentV2DesignLibraryDefault=\"{ApplicationSettings.AbutmentV2DesignLibraryDefault}, UsingInstead=\"{defaultDesign.Name}\")");
                        SolverenNotification.Show(Translation.StringFormat("AbutmentDesignDefaultLibraryNotFoundUsingInstead", defaultDesign.DisplayName+$"({defaultDesign.Name}<->{ApplicationSettings.AbutmentV2DesignLibraryDefault})"), Title, MessageBoxImage.Warning, true);

                        // Update Settings File to reflect the new fallback as default
                        ApplicationSettings.AbutmentV2DesignLibraryDefault = defaultDesign.Name;
                    }
                    else
                    {
                        // config error: at least one abutment design has to be available...
                        ErrorReporting.AddSessionEvent("AbutmentDesignLibraryFolderEmptyOrNotFound");
                        SolverenNotification.Show(Translation.StringFormat("AbutmentDesignLibraryFolderEmptyOrNotFound"), Title, MessageBoxImage.Error, true);
                    }
                }
            }
            else
            { // No names could be loaded from the abutment design library
                ErrorReporting.AddSessionEvent("AbutmentDesignLibraryFolderEmptyOrNotFound");
                SolverenNotification.Show(Translation.StringFormat("AbutmentDesignLibraryFolderEmptyOrNotFound"), Title, MessageBoxImage.Error, true);
            }

            // Load the designs.
            var loadedDesigns = new List<AbutmentDesign>();

            // Loading still runs after the error branches above. A null instance or names list
            // simply yields an empty list.
            if (instance?.DesignNames != null)
            {
                foreach (var name in instance.DesignNames)
                {
                    try
                    {
                        var design = instance.LoadDesign(name);
                        // Turning a null result into an exception sends it down the same reporting
                        // path as a load that throws.
                        if (design == null)
                            throw new Exception("LoadReturnedNull");
                        loadedDesigns.Add(design);
                    }
                    catch (Exception)
                    {
                        // The caught exception is replaced by one that carries only the design
                        // name. That entry is then skipped, so one bad design does not stop the
                        // rest from loading.
                        ErrorReporting.HandleException(new Exception("AbutmentDesignLibraryEntryNotLoadable(Name=\"" + name + "\")"), true);
                        continue; // carry on with other designs
                    }
                }
            }
            
            // The list keeps the library's name order, minus any failed designs. The default
            // chosen above is not part of the return value; it only affects settings and
            // notifications.
            return loadedDesigns;
        }

        private void LoadedAdditionalAbutmentDesignHandler(AbutmentDesign design)
        {
            // Appends to the control's AbutmentDesigns collection without checking for duplicates.
            AbutmentDesigns.Add(design);
        }

        #region undoredo
        private void PrepareAction()
        {
            // Undo state is held by the processor in m_processor, not by this control.
            m_processor.PrepareAction();
        }

        private void UndoAction()
        {
            m_processor.UndoAction();
        }
        #endregion
        private bool PartIsInApplicableTeeth(Tooth t)
        {
            // True only when the tooth is found in the processor's ApplicableTeeth collection.
            return ProcessorView.Processor.ApplicableTeeth.Contains(t);
        }


    }
}
