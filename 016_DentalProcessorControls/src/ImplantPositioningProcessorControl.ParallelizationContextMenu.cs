/*
 * Builds the implant alignment entries of the 3D scene's right-click menu for a clicked implant
 * part, as one part of the implant positioning control. The single method first checks that the
 * click hit an eligible part of a planning implant. It then fills several WinForms menus with
 * entries, each carrying an ImplantAlignmentParameterSet. That set pairs the implant to move with
 * a dictionary of implants and ImplantAlignmentType values, sometimes with an alignment axis or
 * plane. Targets come from the helper's planning implants, the list of implants to work on, scene
 * objects, open planning views and reference planes, and CreateParallelizationContextMenuEntry
 * turns each set into a menu entry before the finished menus are appended to the caller's
 * collection.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.ImplantPlanning;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interactionlogic for ImplantPositioningProcessorControl.xaml
    /// </summary>
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        /// <summary>
        /// Appends to objectItem an alignment menu and a mirror sync menu for the implant that owns
        /// objPart. It returns without adding anything in three cases: the processor or part is
        /// missing, the part is not a ToothPart of an eligible type, or the implant is not on
        /// CurrentTooth while neither the setting nor debug mode allows other implants. Both menus
        /// are added only when more than one planning implant exists.
        /// </summary>
        private void Scene_GetContextMenuStripContent_Parallelization(System.Windows.Forms.ToolStripItemCollection objectItem, ObjectPartInfo objPart)
        {
            //first get selected PlanningImplant
            if (m_processor == null || objPart == null)
            {
                // Without a processor or a clicked part, the caller's menu is left unchanged.
                return;
            }

            // The clicked viewer object must be a ToothPart, and the type check below limits the
            // entry to types in ImplantPlanningPartsThatGetAParallelizationEntryInContextMenu; any
            // other clicked object adds nothing.
            ToothPart selToothPart = objPart.ViewerObject as ToothPart;
            if (selToothPart == null || !ToothPartTypeCollection.ImplantPlanningPartsThatGetAParallelizationEntryInContextMenu.Contains(selToothPart.PartType))
            {
                return;
            }
            // Whichever eligible part was clicked, the implant part of the same tooth is looked
            // up, so every entry below acts on that tooth's PlanningImplant.
            PlanningImplant selectedImplant = selToothPart.Tooth[ToothPartType.Implant] as PlanningImplant;
            if (selectedImplant == null)
            {
                // An eligible part whose tooth has no PlanningImplant is treated as an error
                // rather than skipped, so the exception reaches whoever asked for the menu
                // content.
                throw new Exception("Creation of parallelization context menu entry for clicked ToothPart failed.");
            }
            // Example: right-clicking the implant of tooth 36 while CurrentTooth is tooth 46
            // returns here, unless AllowParallelizationContextMenuForOtherApplicableImplants or
            // ImplantPlanningDebugMode is true.
            if (!selectedImplant.Tooth.Equals(CurrentTooth) && (!ApplicationSettingsProviderImplantPlanning.Instance.AllowParallelizationContextMenuForOtherApplicableImplants && !ApplicationSettings.ImplantPlanningDebugMode))
            {//no parallelization for implants that are not on the implant window
                return;
            }

            string parallelizationEntryString = ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu"] + " (" + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + selectedImplant.ToothNumberForDisplay + ")";


            string parallelizationEntryProstheticString = ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu"] + " (" + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + selectedImplant.ToothNumberForDisplay + ")";




            // Each icon is read from the icon configuration as a WPF image source, cast to
            // BitmapSource and converted to a System.Drawing image, because the WinForms
            // ToolStripMenuItem used by the scene menu takes a System.Drawing.Image.
            var icon1 = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuImplants"] };
            var icon2 = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuProsthetics"] };
            var icon3 = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuAlignTop"] };
            var icon4 = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuMirrorSync"] };
            var icon5 = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuObject"] };

            var source1 = icon1.Source as BitmapSource;
            var source2 = icon2.Source as BitmapSource;
            var source3 = icon3.Source as BitmapSource;
            var source4 = icon4.Source as BitmapSource;
            var source5 = icon5.Source as BitmapSource;


            // mitem1 and mitem2 go on the top-level parallelization items, while mitemAlignTop,
            // mitemMirrorSync and mitemObjekt are also passed as icons for individual entries
            // further down.
            Image mitem1 = ImageHelper.BitmapWPFToBitmap(source1);
            Image mitem2 = ImageHelper.BitmapWPFToBitmap(source2);
            Image mitemAlignTop = ImageHelper.BitmapWPFToBitmap(source3);
            Image mitemMirrorSync = ImageHelper.BitmapWPFToBitmap(source4);

            Image mitemObjekt = ImageHelper.BitmapWPFToBitmap(source5);


            // The arguments are text, image, click handler and name; both text and Name are the
            // translation key and no handler is given, so these items only open sub-menus. mitem2
            // is shared by the two prosthetic menus.
            System.Windows.Forms.ToolStripMenuItem contextItem = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToImplantMenu", mitem1, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToImplantMenu");
            System.Windows.Forms.ToolStripMenuItem contextItemPros = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToProstheticMenu", mitem2, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToProstheticMenu");
            System.Windows.Forms.ToolStripMenuItem contextItemPros2 = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToAngulatedMenu", mitem2, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToAngulatedMenu");


            System.Windows.Forms.ToolStripMenuItem contextAlignTop = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.AlignTopMenu", mitemAlignTop, null, "ContextMenu.ImplantForImplantPlanning.AlignTopMenu");
            // These four containers have no icon; they collect the entries for other implants
            // built in the settings-dependent block further down.
            System.Windows.Forms.ToolStripMenuItem contextItemImplants = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherImplantToImplantMenu", null, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherImplantToImplantMenu");
            System.Windows.Forms.ToolStripMenuItem contextItemProsToImplants = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherImplantToProstheticMenu", null, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherImplantToProstheticMenu");
            System.Windows.Forms.ToolStripMenuItem contextItemImplantsToPros = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherProstheticToImplantMenu", null, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherProstheticToImplantMenu");
            System.Windows.Forms.ToolStripMenuItem contextItemPrsoToPros = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherProstheticsToProstheticsMenu", null, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeOtherProstheticsToProstheticsMenu");





            // add all implants and angulated prosthetics as targets
            if (ListWithPlanningImplantsToWorkOn.Contains(selectedImplant))
            {
                // Sorting by ToothNumber gives the sub-menu a stable order, and ToList
                // materializes the sorted query before the loop.
                foreach (PlanningImplant pi in (from implant in ImplantPlanningHelper.PlanningImplants
                                                orderby implant.ToothNumber
                                                select implant).ToList())
                {
                    // Jaw filter, traced case by case: pi is skipped when it is upper and the
                    // selected implant has IsUpper explicitly false, or when pi is lower and the
                    // selected implant's IsLower is false or unset. A pi with both flags unset is
                    // always kept, and an upper pi is kept when the selected implant's IsUpper is
                    // unset.
                    if (pi != selectedImplant &&
                        (!(pi.IsUpper.GetValueOrDefault(false) && !selectedImplant.IsUpper.GetValueOrDefault(true)) &&
                        !(pi.IsLower.GetValueOrDefault(false) && !selectedImplant.IsLower.GetValueOrDefault(false))))
                    {//do not include the implant itself and the implant the action for parallelization is performed on... and do not include implant of different jaws
                        // In this block the second constructor argument is pi and the dictionary
                        // maps the selected implant to the alignment type. The settings-dependent
                        // block below uses the opposite arrangement, with the selected implant as
                        // second argument and pi as key.
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                               new Dictionary<PlanningImplant, ImplantAlignmentType>()
                            {
                                {selectedImplant, ImplantAlignmentType.PointOverZAxisToPoint}
                            });
                        // The plain entry for every remaining implant goes straight into
                        // contextItem. The prosthetic-axis and angulated-axis variants below are
                        // added only when the helper checks pass, and each is labelled with an
                        // extra translated suffix.
                        contextItem.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay, ap1, null));

                        // hasAngulatedProsthetic and isAngulatedImplant are checked independently,
                        // so a pi that passes both gets three entries in contextItem: plain,
                        // prosthetic axis and angulated axis.
                        if (hasAngulatedProsthetic(pi))
                        {
                            var ap1A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                   new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                {
                                {selectedImplant, ImplantAlignmentType.PointOverProstheticAxisToPoint}
                                });
                            contextItem.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ProstheticAxisAddition"], ap1A, null));
                        }

                        if (isAngulatedImplant(pi))
                        {
                            var ap1A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                   new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                {
                                {selectedImplant, ImplantAlignmentType.PointOverAngulatedAxisToPoint}
                                });
                            contextItem.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.AngulatedAxisAddition"], ap1A, null));
                        }

                        // contextItemPros is filled here only when the selected implant itself has
                        // an angulated prosthetic. Its entries use PointOverZAxis,
                        // PointOverProstheticAxis and PointOverAngulatedAxis, without the ToPoint
                        // variants used in contextItem.
                        if (hasAngulatedProsthetic(selectedImplant))
                        {
                            var ap2 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                   new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                {
                                {selectedImplant, ImplantAlignmentType.PointOverZAxis}
                                });
                            contextItemPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay, ap2, null));

                            if (hasAngulatedProsthetic(pi))
                            {
                                var ap2A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                       new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                    {
                                {selectedImplant, ImplantAlignmentType.PointOverProstheticAxis}
                                    });
                                contextItemPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ProstheticAxisAddition"], ap2A, null));
                            }

                            if (isAngulatedImplant(pi))
                            {
                                var ap2A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                        new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                    {
                                {selectedImplant, ImplantAlignmentType.PointOverAngulatedAxis}
                                    });
                                contextItemPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.AngulatedAxisAddition"], ap2A, null));
                            }
                        }

                        // contextItemPros2 likewise depends on the selected implant being
                        // angulated. Each entry uses one of the three
                        // PointOverAngulatedAxisRotation types, chosen by what pi has.
                        if (isAngulatedImplant(selectedImplant))
                        {
                            var ap3 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                   new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                {
                                {selectedImplant, ImplantAlignmentType.PointOverAngulatedAxisRotation}
                                });
                            contextItemPros2.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay, ap3, null));

                            if (hasAngulatedProsthetic(pi))
                            {
                                var ap3A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                        new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                    {
                                {selectedImplant, ImplantAlignmentType.PointOverAngulatedAxisRotationProsthetic}
                                    });
                                contextItemPros2.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ProstheticAxisAddition"], ap3A, null));
                            }

                            if (isAngulatedImplant(pi))
                            {
                                var ap3A = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                                        new Dictionary<PlanningImplant, ImplantAlignmentType>()
                                    {
                                {selectedImplant, ImplantAlignmentType.PointOverAngulatedAxisRotationAngulated}
                                    });
                                contextItemPros2.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.AngulatedAxisAddition"], ap3A, null));
                            }
                        }
                    }
                }
            }

            // Runs under the same flags that let the early CurrentTooth check accept other
            // implants. Its source is ListWithPlanningImplantsToWorkOn in its own order, not the
            // helper list sorted by tooth number.
            if (ApplicationSettingsProviderImplantPlanning.Instance.AllowParallelizationContextMenuForOtherApplicableImplants || ApplicationSettings.ImplantPlanningDebugMode)
            {//add parallelization of other implants that are maybe not visible in any implant planning stage right now
                // piOthers collects every implant that passes the jaw filter, so the "all others"
                // entries below can align all of them with one parameter set.
                List<PlanningImplant> piOthers = new List<PlanningImplant>();
                foreach (PlanningImplant pi in ListWithPlanningImplantsToWorkOn)
                {
                    // Same jaw filter as the first loop, with pi and the selected implant in the
                    // same roles.
                    if (pi != selectedImplant &&
                        (!(pi.IsUpper.GetValueOrDefault(false) && !selectedImplant.IsUpper.GetValueOrDefault(true)) &&
                        !(pi.IsLower.GetValueOrDefault(false) && !selectedImplant.IsLower.GetValueOrDefault(false)))) //do not include the implant itself and the implant the action for parallelization is performed on... and do not include implant of different jaws
                    {
                        // Four sets are built per pi, one per menu, using PointOverZAxisToPoint,
                        // PointOverProstheticAxisToPoint, PointOverZAxis and
                        // PointOverProstheticAxis. Unlike the first block, no angulated checks are
                        // made here.
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                                               new Dictionary<PlanningImplant, ImplantAlignmentType>()
                        {
                                {pi, ImplantAlignmentType.PointOverZAxisToPoint}
                        });
                        // Each label is the translated implant word plus ToothNumberForDisplay;
                        // the entries with the two plain-axis types append the prosthetic axis
                        // suffix.
                        contextItemImplants.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay, ap1, null));

                        var ap2 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                                               new Dictionary<PlanningImplant, ImplantAlignmentType>()
                        {
                                {pi, ImplantAlignmentType.PointOverProstheticAxisToPoint}
                        });
                        contextItemProsToImplants.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay, ap2, null));

                        var ap3 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                                              new Dictionary<PlanningImplant, ImplantAlignmentType>()
                        {
                                {pi, ImplantAlignmentType.PointOverZAxis}
                        });
                        contextItemImplantsToPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ProstheticAxisAddition"], ap3, null));

                        var ap4 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                                              new Dictionary<PlanningImplant, ImplantAlignmentType>()
                        {
                                {pi, ImplantAlignmentType.PointOverProstheticAxis}
                        });
                        contextItemPrsoToPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi.ToothNumberForDisplay + ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ProstheticAxisAddition"], ap4, null));
                        piOthers.Add(pi);
                    }
                }
                // With no other implant passing the filter, neither the "all others" entries nor
                // the nested sub-menus are added, so no empty sub-menu appears from this block.
                if (piOthers.Count > 0)
                {
                    //sub menus for the menu entries for all other implants than the selected one

                    var apAll1dict = new Dictionary<PlanningImplant, ImplantAlignmentType>();
                    // Dictionary.Add throws ArgumentException on a repeated key, so each implant
                    // may appear only once in piOthers; this holds as long as
                    // ListWithPlanningImplantsToWorkOn has no duplicates. Example: with implants
                    // 14 and 16 remaining, apAll1 maps both to PointOverZAxisToPoint in one set.
                    piOthers.ForEach(aitwo => apAll1dict.Add(aitwo, ImplantAlignmentType.PointOverZAxisToPoint));
                    var apAll1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant, apAll1dict);

                    var apAll2dict = new Dictionary<PlanningImplant, ImplantAlignmentType>();
                    piOthers.ForEach(aitwo => apAll2dict.Add(aitwo, ImplantAlignmentType.PointOverProstheticAxisToPoint));
                    var apAll2 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant, apAll2dict);

                    var apAll3dict = new Dictionary<PlanningImplant, ImplantAlignmentType>();
                    piOthers.ForEach(aitwo => apAll3dict.Add(aitwo, ImplantAlignmentType.PointOverZAxis));
                    var apAll3 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant, apAll3dict);

                    var apAll4dict = new Dictionary<PlanningImplant, ImplantAlignmentType>();
                    piOthers.ForEach(aitwo => apAll4dict.Add(aitwo, ImplantAlignmentType.PointOverProstheticAxis));
                    var apAll4 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant, apAll4dict);


                    // Each "all others" entry comes after the per-implant entries of its menu.
                    contextItemImplants.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeAllOthersEntry"], apAll1, null));

                    contextItemProsToImplants.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeAllOthersEntry"], apAll2, null));

                    contextItemImplantsToPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeAllOthersEntry"], apAll3, null));

                    contextItemPrsoToPros.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeAllOthersEntry"], apAll4, null));


                    // contextItemImplants is nested in contextItem and contextItemProsToImplants
                    // in contextItemPros. The latter makes contextItemPros non-empty even when the
                    // selected implant has no angulated prosthetic.
                    contextItem.DropDownItems.Add(contextItemImplants);
                    contextItemPros.DropDownItems.Add(contextItemProsToImplants);



                }
            }

            // The alignment and mirror menus are built only when at least two planning implants
            // exist; with one, objectItem receives nothing from this method.
            if (ImplantPlanningHelper.PlanningImplants.Count > 1)
            {

                // The icon for the top-level alignment menu is loaded again from the same key as
                // icon1 and converted separately.
                var icon_li = new System.Windows.Controls.Image() { Source = ConfigBase.Icon["ContextMenu.ImplantForImplantPlanning.ParallelizationMenuImplants"] };

                var source_li = icon_li.Source as BitmapSource;

                Image mitemi = ImageHelper.BitmapWPFToBitmap(source_li);

                // Top-level container for all alignment sub-menus; it is added to objectItem once
                // its children are in place.
                System.Windows.Forms.ToolStripMenuItem implantalignmenumenu = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.implantAlignmentMenu", mitemi, null, "ContextMenu.ImplantForImplantPlanning.implantAlignmentMenu");

                #region parallelization menu for imports and implant prosthetics to other objects that are allowed
                // contextItem is always added here, even when it received no entries, while the
                // prosthetic, angulated and align-top menus below are added only when they have
                // entries.
                implantalignmenumenu.DropDownItems.Add(contextItem);
                List<ImplantPlanning.ToothPartForAlignment> toothPartsOtherImports = new List<ImplantPlanning.ToothPartForAlignment>();

                // Candidate alignment objects are scene ToothParts that are not disposed and are
                // not implant library part types; ToList copies the filtered set before iterating.
                // The type check below narrows them to
                // AllowParallelizationOfImplantsToTheseObjects.
                foreach (DentalBaseDotNet.ViewerObject tp in ((Viewer)GetScene()).ViewerObjects.Where(vo => !vo.IsDisposedViewerObject && vo as ToothPart != null && !ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains((vo as ToothPart).PartType)).ToList()) //no other implants possible as align objects
                {
                    ToothPart tpTP = tp as ToothPart;
                    if (tpTP != null)
                    {
                        //objects...
                        if (ToothPartTypeCollection.AllowParallelizationOfImplantsToTheseObjects.Contains(tpTP.PartType))
                        {
                            // The wrapper's Name later supplies the entry label, and
                            // tp.tp.AxisOcclusal becomes the alignment axis.
                            ImplantPlanning.ToothPartForAlignment ta = new ImplantPlanning.ToothPartForAlignment();
                            ta.tp = tpTP;
                            toothPartsOtherImports.Add(ta);
                        }
                    }
                }

                // Created in every case, but attached only when at least one object qualifies,
                // after a separator that splits object targets from implant targets.
                var mitem5a = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu", mitemObjekt, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu");
                if (toothPartsOtherImports.Count > 0)
                {//implants to other objects

                    contextItem.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                    contextItem.DropDownItems.Add(mitem5a);

                    foreach (ImplantPlanning.ToothPartForAlignment tp in toothPartsOtherImports)
                    {
                        // For objects the dictionary holds only the selected implant, with
                        // PointOverZAxisToAxis, and AlignmentAxis carries the object's occlusal
                        // axis instead of another implant.
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                    new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.PointOverZAxisToAxis } });
                        ap1.AlignmentAxis = tp.tp.AxisOcclusal;


                        // These object entries get mitemObjekt as their icon; the prosthetic and
                        // angulated object entries below pass null.
                        mitem5a.DropDownItems.Add(CreateParallelizationContextMenuEntry(tp.Name, ap1, mitemObjekt));
                    }
                }

                // contextItemPros has entries only if the selected implant has an angulated
                // prosthetic or the other-implants sub-menu was nested in it.
                if (contextItemPros.DropDownItems.Count > 0)
                {
                    implantalignmenumenu.DropDownItems.Add(contextItemPros);

                    if (toothPartsOtherImports.Count > 0)
                    {//prosthetics to other objects

                        // A separate object sub-menu item is created for each parent menu, because
                        // a WinForms ToolStripItem belongs to one collection at a time; it reuses
                        // the prosthetic icon.
                        var mitem5aa = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu", mitem2, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu");

                        contextItemPros.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                        contextItemPros.DropDownItems.Add(mitem5aa);

                        foreach (ImplantPlanning.ToothPartForAlignment tp in toothPartsOtherImports)
                        {
                            // Same object targets as for the implant axis, but with
                            // PointOverProstheticAxisToAxis.
                            var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                  new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.PointOverProstheticAxisToAxis } });
                            ap1.AlignmentAxis = tp.tp.AxisOcclusal;


                            mitem5aa.DropDownItems.Add(CreateParallelizationContextMenuEntry(tp.Name, ap1, null));
                        }



                    }
                }

                // contextItemPros2 is filled only in the first block and only for an angulated
                // selected implant, so this menu appears only in that case.
                if (contextItemPros2.DropDownItems.Count > 0)
                {
                    implantalignmenumenu.DropDownItems.Add(contextItemPros2);

                    if (toothPartsOtherImports.Count > 0)
                    {//angulated

                        var mitem5aa = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu", mitem2, null, "ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.ParallelizeThisToObjectMenu");

                        contextItemPros2.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                        contextItemPros2.DropDownItems.Add(mitem5aa);

                        foreach (ImplantPlanning.ToothPartForAlignment tp in toothPartsOtherImports)
                        {
                            // Uses PointOverAngulatedAxisRotationToAxis with the object's occlusal
                            // axis.
                            var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                  new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.PointOverAngulatedAxisRotationToAxis } });
                            ap1.AlignmentAxis = tp.tp.AxisOcclusal;


                            mitem5aa.DropDownItems.Add(CreateParallelizationContextMenuEntry(tp.Name, ap1, null));
                        }
                    }
                }
                #endregion


                //views
                foreach (ImplantPlanningView openedImplantPlanningView in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {//only those open right now, these views could be closed at any moment...
                    // Each open planning view that is neither implant dependent nor panoramic
                    // supplies a plane from its secondary normal and centre, read while the menu
                    // is being built.
                    if (!openedImplantPlanningView.IsImplantDependent && !openedImplantPlanningView.IsPanoramic)
                    {//results in align to
                        // Every align-top entry uses AlignToSecondaryView for the selected implant
                        // and differs only in AlignmentPlane.
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.AlignToSecondaryView } });
                        ap1.AlignmentPlane = new CPlane(openedImplantPlanningView.SecondaryNormal, openedImplantPlanningView.SecondaryCenter);

                        contextAlignTop.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.AlignTop.SecondaryView"] + " " + ImplantPlanningHelper.GetImplantPlanningViewDefaultDescriptionString(openedImplantPlanningView.ImplantPlanningViewType), ap1, null));
                    }
                }
                // Unlike the parallelization loops, this filter needs both implants to have
                // IsUpper true or both IsLower true, so an implant with unset jaw flags neither
                // gets nor gives entries here.
                foreach (var pi2 in (from impl in ImplantPlanningHelper.PlanningImplants
                                     orderby impl.ToothNumber
                                     select impl).ToList())
                {
                    if (pi2 != selectedImplant && ((pi2.IsUpper.GetValueOrDefault(false) && selectedImplant.IsUpper.GetValueOrDefault(false)) ||
                        (pi2.IsLower.GetValueOrDefault(false) && selectedImplant.IsLower.GetValueOrDefault(false))))
                    {//only implants of the same jaw...
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.AlignToSecondaryView } });
                        // The occlusal axis selected in pi's implant config is scaled by its bone
                        // height offset, which is 0 when unset. The result is multiplied by
                        // pi.MatrixToWorld and by the matrix stored as "ImplantMatrixOnFileLoad",
                        // which falls back to the default Matrix4 when no value is returned.
                        Vec3 alignPoint = pi2.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault() * pi2.MatrixToWorld * (pi2.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedAxisOcclusal * pi2.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedBoneHeightOffset.GetValueOrDefault(0));
                        // The plane's normal is the jaw's top axis and it passes through the point
                        // derived from pi.
                        ap1.AlignmentPlane = new CPlane(ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop, alignPoint);

                        contextAlignTop.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.ParallelizationMenu.Implant"] + " " + pi2.ToothNumberForDisplay, ap1, mitemAlignTop));
                    }
                }
                foreach (ImplantPlanningGeneralReferencePlane boneReductionPlane in boneMaskPlanes)
                {//only of same jaws.
                    // A flagged bone reduction plane matches in two cases: the plane is upper and
                    // the selected IsUpper is true, or the plane is lower and the selected IsUpper
                    // is explicitly false. A selected implant with IsUpper unset matches no
                    // flagged plane.
                    if (boneReductionPlane.boneReductionPlaneUpper.HasValue && ((boneReductionPlane.boneReductionPlaneUpper.GetValueOrDefault(false) && selectedImplant.IsUpper.GetValueOrDefault(false)) ||
                        ((!boneReductionPlane.boneReductionPlaneUpper.GetValueOrDefault(false) && !selectedImplant.IsUpper.GetValueOrDefault(true)))))
                    {
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.AlignToSecondaryView } });
                        // The plane's occlusal axis is the normal and GetCenter the point, and its
                        // Name labels the entry.
                        ap1.AlignmentPlane = new CPlane(boneReductionPlane.AxisOcclusal, boneReductionPlane.GetCenter());
                        contextAlignTop.DropDownItems.Add(CreateParallelizationContextMenuEntry(boneReductionPlane.Name, ap1, mitemAlignTop));
                    }
                }

                // General reference planes of the jaw whose boneReductionPlaneUpper is unset are
                // offered to every selected implant, whatever its jaw.
                foreach (ToothPart tp in ImplantPlanningHelper.Jaw.AllPartsOfType(ToothPartType.ImplantPlanningGeneralReferencePlane))
                {
                    ImplantPlanningGeneralReferencePlane genRefPlane = tp as ImplantPlanningGeneralReferencePlane;
                    if (genRefPlane != null && !genRefPlane.boneReductionPlaneUpper.HasValue)
                    {
                        var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, selectedImplant,
                new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.AlignToSecondaryView } });
                        ap1.AlignmentPlane = new CPlane(genRefPlane.AxisOcclusal, genRefPlane.GetCenter());
                        contextAlignTop.DropDownItems.Add(CreateParallelizationContextMenuEntry(genRefPlane.Name, ap1, mitemAlignTop));
                    }
                }

                // The align-top menu is attached only when views, implants or planes gave it
                // entries.
                if (contextAlignTop.DropDownItems.Count > 0)
                {
                    implantalignmenumenu.DropDownItems.Add(contextAlignTop);
                }
                // The alignment menu is appended before the mirror menu, which fixes their order
                // in the caller's collection.
                objectItem.Add(implantalignmenumenu);

                {
                    // The mirror sync menu is added even when no other implant passes the jaw
                    // filter and it stays empty.
                    var implantmirrormenu = new System.Windows.Forms.ToolStripMenuItem("ContextMenu.ImplantForImplantPlanning.implantMirrorSyncMenu", mitemMirrorSync, null, "ContextMenu.ImplantForImplantPlanning.implantMirrorSyncMenu");

                    //realigns an implant onto this implant
                    foreach (PlanningImplant pi in (from implant in ImplantPlanningHelper.PlanningImplants
                                                    orderby implant.ToothNumber
                                                    select implant).ToList())
                    {
                        if (pi != selectedImplant && (!(pi.IsUpper.GetValueOrDefault(false) && !selectedImplant.IsUpper.GetValueOrDefault(true)) &&
                            !(pi.IsLower.GetValueOrDefault(false) && !selectedImplant.IsLower.GetValueOrDefault(false))))
                        {//do not include the implant itself and the implant the action for parallelization is performed on... and do not include implant of different jaws

                            // As in the first parallelization loop, pi is the second argument and
                            // the selected implant is the key, here with
                            // PositionMirrorPointOffsetFromNormal. The alignment axis is the top
                            // axis of pi's jaw.
                            var ap1 = new ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter.AlignToolOfExistingImplant, pi,
                                new Dictionary<PlanningImplant, ImplantAlignmentType>() { { selectedImplant, ImplantAlignmentType.PositionMirrorPointOffsetFromNormal } });

                            ap1.AlignmentAxis = pi.Jaw.ImplantPlanningData.JawAxisTop;

                            implantmirrormenu.DropDownItems.Add(CreateParallelizationContextMenuEntry(ConfigBase.Translation["ContextMenu.ImplantForImplantPlanning.implantMirrorSyncMenu.Entry"] + " " + pi.ToothNumberForDisplay, ap1, mitemMirrorSync));
                        }
                    }

                    objectItem.Add(implantmirrormenu);
                }
            }
        }
    }
}
