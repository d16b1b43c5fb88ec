/*
 * Builds a context menu for a selection of viewer objects and shows it through the viewer of the
 * first object. It first scans the tooth parts and the given teeth once to collect flags: scan
 * plugins, registration state, implants, reconstructions, tooth colors, library models and
 * materials. It then fills the menu in a fixed order: headers, registration status, view and
 * rendering options, texture options, library and info entries, and a tooth selection toggle. Each
 * clickable entry routes to OnToothPartListEvents, with its Tag holding the parts, the restricting
 * teeth or texture data for that handler to act on. The menu is built every time but is shown only
 * when the viewer of the first part allows context menus.
 */
using DentalConfig;
using DentalData;

using DentalGUIHelper;
using DentalHelperLib;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DentalData.Config;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalProcessors;
using static DentalBaseDotNet.ViewerObject;
using System.Drawing;

namespace DentalProcessorControls
{
    public partial class GroupSelector : System.Windows.Controls.UserControl, IDisposable, IHotkeyHandler
    {
        /// <summary>
        /// Does nothing for a null or empty parts list. menuTeeth drives the header count and the
        /// tooth-based entries. A non-empty toothRestriction replaces parts as the Tag of
        /// tooth-level entries and decides which teeth the selection toggle reads. dvItemName
        /// becomes the top header line.
        /// </summary>
        public static void ShowContextMenuForParts(List<ViewerObject> parts, List<Tooth> menuTeeth, List<Tooth> toothRestriction, string dvItemName)
        {
            if (parts == null || parts.Count == 0)
                return;
            // An empty restriction is turned into null, so every later "toothRestriction == null"
            // check treats it as absent and the selection block never indexes an empty list.
            if (toothRestriction != null && toothRestriction.Count == 0)
                toothRestriction = null;

            var cMenu = new ContextMenuStrip();
            cMenu.Renderer = SolverenToolStripRenderer.Instance;
            var menuItems = cMenu.Items;

            // scanPlugins removes duplicates, while scanPluginsText builds the ';'-joined label.
            // For example, parts with plugins ["A","B"] and ["B"] give "A;B".
            var scanPlugins = new List<string>() ;
            String scanPluginsText = "";
            bool someToothPartsAlreadyRegistered = false;
            bool someToothPartsNotYetRegistered = false;

            // Taken from the first part only and may be null; the zoom check below allows for
            // that.
            Viewer viewer = parts[0].Viewer;

            // Only ToothPart entries take part in the plugin, registration and material scan;
            // other viewer objects are used only for the display options.
            List<ToothPart> tParts = parts.Where(p => p is ToothPart).Cast<ToothPart>().ToList();
            bool isCuttedToothPartWithPreparationLine = false;
            foreach (var tp in tParts)
            {
                foreach (var scanPlugin in tp.ScanPlugins)
                {
                    if ((String.IsNullOrEmpty(scanPlugin)==false) && (scanPlugins.Contains(scanPlugin) == false))
                    {
                        scanPlugins.Add(scanPlugin);
                        if (String.IsNullOrEmpty(scanPluginsText) == false)
                            scanPluginsText += ";";
                        scanPluginsText += scanPlugin;
                    }
                }

                // A null IsUnregistered keeps the part out of the registration status. Any
                // non-null value makes the status line appear, and a true value switches that line
                // to the "unregistered parts exist" text.
                if (tp.IsUnregistered != null)
                {
                    someToothPartsAlreadyRegistered = true;
                    if (tp.IsUnregistered.Value)
                        someToothPartsNotYetRegistered = true;
                }

                // A reconstruction or model-builder result part counts as having a material when
                // MaterialName or Material is non-blank and is not "-" after trimming.
                if ((ToothPartTypeCollection.Reconstructions.Contains(tp.PartType) || ToothPartTypeCollection.ModelBuilderAndStudyModelResults.Contains(tp.PartType)) && (
                        (String.IsNullOrWhiteSpace(tp.MaterialName) == false && tp.MaterialName.Trim() != "-") ||
                        (String.IsNullOrWhiteSpace(tp.Material) == false && tp.Material.Trim() != "-")
                    ))
                    isCuttedToothPartWithPreparationLine = true;
            }

            bool teethHaveImplants = false;
            bool teethHaveReconstructions = false;
            bool teethHaveToothColors = false;
            bool teethHaveLibraryModel = false;
            // Seeded from the part scan, so either a qualifying part or a qualifying tooth below
            // can enable the ShowMaterialName entry.
            var teethHaveReconstructionsWithMaterial = isCuttedToothPartWithPreparationLine;
            if (menuTeeth != null)
            {
                foreach (Tooth tooth in menuTeeth)
                {
                    // Each flag is tested only until the first tooth sets it. A tooth counts as
                    // having an implant if it has an Implant part, or if it has an ImplantConfig
                    // together with an implant base or a library implant part.
                    if (!teethHaveImplants)
                        teethHaveImplants = tooth[ToothPartType.Implant] != null || (tooth.ImplantConfig != null && (tooth[ToothPartType.ImplantBase] != null || tooth.GetPartByType(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary) != null));

                    if (!teethHaveReconstructions)
                        teethHaveReconstructions = tooth.GetPartByType(new ToothPartTypeCollection(ToothPartType.FilledPreparation, ToothPartType.FacetPreparation, ToothPartType.Crown, ToothPartType.FacetTooth, ToothPartType.PartialCrown, ToothPartType.Veneer)) != null;

                    if (!teethHaveToothColors)
                        teethHaveToothColors = String.IsNullOrEmpty(tooth.ToothColor) == false;

                    if (!teethHaveLibraryModel)
                        teethHaveLibraryModel |= tooth.GetAllPartsByType(ToothPartTypeCollection.ModelBuilderHelperParts).Count > 0;

                    // Material is also taken from tooth-level properties, but only for
                    // reconstruction types in TeethWithReconstructions, and with the same "-" rule
                    // as for parts.
                    if (ReconstructionTypeCollection.TeethWithReconstructions.Contains(tooth.ReconstructionType))
                    {
                        teethHaveReconstructionsWithMaterial |=
                            (String.IsNullOrWhiteSpace(tooth.MaterialName) == false && tooth.MaterialName.Trim() != "-") ||
                            (String.IsNullOrWhiteSpace(tooth.Material) == false && tooth.Material.Trim() != "-");
                    }
                }
            }

            // A null menuTeeth is counted as zero teeth for the header.
            var menuTeethCount = menuTeeth == null ? 0 : menuTeeth.Count;
            // Example: 3 teeth and 5 parts give "3 Teeth (5 ToothParts )". A single part or a part
            // count equal to the tooth count gives no bracket.
            var str2 = menuTeethCount == 1 ? ConfigBase.Translation["Tooth"] : ConfigBase.Translation["Teeth"];
            var header2 = menuTeethCount + " " + str2;
            if (parts.Count != menuTeethCount && parts.Count != 1)
                header2 += " (" + parts.Count + " " + ConfigBase.Translation["ToothParts"] + " )";

            var menuHeader2 = new ToolStripLabel(header2);
            menuHeader2.Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold;
            // Both headers are inserted at index 0, so the dvItemName header inserted second ends
            // up above the tooth count header.
            menuItems.Insert(0, menuHeader2);
            menuHeader2.Name = "GroupBoxContextMenuHeader_ToolStripHelperTranslateTextInsteadOfName";
            menuHeader2.Tag = toothRestriction;

            var menuHeader1 = new ToolStripLabel(dvItemName);
            menuHeader1.Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold;
            menuItems.Insert(0, menuHeader1);
            menuHeader1.Name = "GroupBoxContextMenuHeader_ToolStripHelperTranslateTextInsteadOfName";
            menuHeader1.Tag = toothRestriction;

            {
                //DescriptionForRegistrationPart
                if (someToothPartsAlreadyRegistered)
                {
                    // This check recurs throughout the method: a separator is added only when the
                    // last item is not already one, so no two separators end up next to each
                    // other.
                    if ((menuItems.Count>0) && ((menuItems[menuItems.Count - 1] is ToolStripSeparator)==false) )
                    {
                        menuItems.Add(new ToolStripSeparator());
                    }

                    if (someToothPartsNotYetRegistered)
                    {
                        var l5 = new ToolStripLabel(ConfigBase.Translation["GroupSelectorUnregisteredPartsExist"], null, false, null, "GroupSelectorUnregisteredPartsExist");
                        l5.Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadline;
                        l5.Tag = "DescriptionText";
                        menuItems.Add(l5);
                    }
                    else
                    {
                        var l5 = new ToolStripLabel(ConfigBase.Translation["GroupSelectorRegistrationPartsDone"], null, false, null, "GroupSelectorRegistrationPartsDone");
                        menuItems.Add(l5);
                    }
                }
            }

            if ((menuItems.Count > 0) && ((menuItems[menuItems.Count - 1] is ToolStripSeparator) == false))
                menuItems.Add(new ToolStripSeparator());

            // A selection that contains any DicomObject gets only the stipple alpha entry here,
            // and skips zoom, rotation, cut view, opacity and rendering modes. The texture and
            // later blocks still apply to it.
            if (parts.Any(p => p is DicomObject))
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Dicom.UseStippleAlpha"], null, OnToothPartListEvents, "Dicom.UseStippleAlpha") { Tag = parts });
            }
            else
            {
                // A null viewer still gets the zoom entry; only a viewer that suppresses user zoom
                // removes it.
                if (viewer == null || !viewer.SuppressUserZoom)
                {
                    menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ZoomToObject"], null, OnToothPartListEvents, "ZoomToObject") { Tag = parts });
                }

                // The rotation submenu needs all teeth to be on the same jaw, checked as the same
                // IsLower value as the first tooth, and is left out in implant planning mode.
                if (menuTeeth != null && menuTeeth.Count > 0 && menuTeeth.All(t => t.IsLower == menuTeeth[0].IsLower))
                {
                    if (ApplicationSettings.ImplantPlanningMode == false)
                    {
                        var item = new ToolStripMenuItem(ConfigBase.Translation["RotateViewTo"], null, null, "RotateViewTo");
                        menuItems.Add(item);

                        // Every rotation target gets the restricting teeth as its Tag when they
                        // are given, and otherwise the parts, so the handler aligns the view to
                        // the narrower set.
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToInsertionDirection"], null, OnToothPartListEvents, "RotateViewToInsertionDirection")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToOcclusalDirection"], null, OnToothPartListEvents, "RotateViewToOcclusalDirection")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });

                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToMesialDirection"], null, OnToothPartListEvents, "RotateViewToMesialDirection")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToMesialDirectionInInsertionPlane"], null, OnToothPartListEvents, "RotateViewToMesialDirectionInInsertionPlane")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });

                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToMesialDirectionAxisOTop"], null, OnToothPartListEvents, "RotateViewToMesialDirectionAxisOTop")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToMesialDirectionInInsertionPlaneAxisOTop"], null, OnToothPartListEvents, "RotateViewToMesialDirectionInInsertionPlaneAxisOTop")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });

                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToBuccalDirection"], null, OnToothPartListEvents, "RotateViewToBuccalDirection")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToBuccalDirectionInInsertionPlane"], null, OnToothPartListEvents, "RotateViewToBuccalDirectionInInsertionPlane")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });

                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToBuccalDirectionAxisOTop"], null, OnToothPartListEvents, "RotateViewToBuccalDirectionAxisOTop")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RotateViewToBuccalDirectionInInsertionPlaneAxisOTop"], null, OnToothPartListEvents, "RotateViewToBuccalDirectionInInsertionPlaneAxisOTop")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction
                        });

                        // The two tilt entries differ from the plain rotation entries only by
                        // their names and by carrying tool tips.
                        item.DropDownItems.Add(new ToolStripMenuItem(ConfigBase.Translation["TiltViewToInsertionDirection2"], null, OnToothPartListEvents, "TiltViewToInsertionDirection2")
                        {
                            Tag = toothRestriction == null ? parts : toothRestriction,
                            ToolTipText = ConfigBase.Translation["TiltViewToInsertionDirection2.ToolTip"]
                        });
                        var t1 = new ToolStripMenuItem(ConfigBase.Translation["TiltViewToOcclusalDirection2"], null, OnToothPartListEvents, "TiltViewToOcclusalDirection2");
                        t1.ToolTipText = ConfigBase.Translation["TiltViewToOcclusalDirection2.ToolTip"];
                        t1.Tag = toothRestriction == null ? parts : toothRestriction;
                        item.DropDownItems.Add(t1);
                    }
                }

                if (ApplicationSettings.ShowToothCutView == true)
                {
                    menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ToothCutView.ShowCutHere"], null, OnToothPartListEvents, "ShowCutHere") { Tag = parts });

                    // The jaw is found from the tooth parts alone. Its cut view controller, when
                    // it is a ToothCutViewController, appends its own rotation entries straight
                    // into this menu's item collection.
                    Jaw jaw = GetJawFromToothParts(tParts);
                    if (jaw != null)
                    {
                        ToothCutViewController cutViewController = jaw.CutViewController as ToothCutViewController;
                        if (cutViewController != null)
                        {
                            cutViewController.CreateGroupSelectorRotationContextMenu(menuItems, tParts, toothRestriction);
                        }
                    }
                }

                if (parts != null)
                {
                    // Opacity entries appear when at least one part lets users change opacity.
                    // Each entry's check state comes from CheckStateConfigurator with a band
                    // predicate: exactly 1, [0.9,1), [0.75,0.9), [0.5,0.75), [0.25,0.5), and below
                    // 0.25. For example, 0.8 falls in the 75 band, and a value above 1 matches no
                    // band.
                    if (parts.Any(p => p.OpacityIsFixedForUsers==false) ) 
                    {
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.100"], null, OnToothPartListEvents, "Opacity.100") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity == 1) });
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.90"], null, OnToothPartListEvents, "Opacity.90") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity >= 0.9 && x.Opacity < 1) });
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.75"], null, OnToothPartListEvents, "Opacity.75") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity >= 0.75 && x.Opacity < 0.9) });
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.50"], null, OnToothPartListEvents, "Opacity.50") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity >= 0.5 && x.Opacity < 0.75) });
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.25"], null, OnToothPartListEvents, "Opacity.25") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity >= 0.25 && x.Opacity < 0.5) });
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Opacity.10"], null, OnToothPartListEvents, "Opacity.10") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Opacity < 0.25) });
                    }
                }

                // Molar stoop and molar approximation volume parts suppress all rendering mode
                // entries (wireframe, outline, flat shading, point cloud) for the whole selection.
                var isMolarStoop = parts != null && parts.Any(p => p is ToothPart && ((p as ToothPart).PartType == ToothPartType.MolarStoop || (p as ToothPart).PartType == ToothPartType.MolarApproximationVolume)); 
                if (isMolarStoop == false)
                {
                    menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Wireframe"], null, OnToothPartListEvents, "Wireframe") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Wireframe) });
                    // Outline entries need renderer support. The add and remove outline entries
                    // also need a non-empty debug setting, and they reuse the Outline predicate
                    // for their check state.
                    if (DentalProcessorDLL.OutlineRenderingSupported)
                    {
                        menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["Outline"], null, OnToothPartListEvents, "Outline") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Outline) });
                        if (String.IsNullOrEmpty(ApplicationSettings.DebugShowAddOutline) == false)
                        {
                            menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["AddOutlines"], null, OnToothPartListEvents, "AddOutlines") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Outline) });
                            menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["RemoveOutlines"], null, OnToothPartListEvents, "RemoveOutlines") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.Outline) });
                        }
                    }
                    menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["FlatShadingOnly"], null, OnToothPartListEvents, "FlatShadingOnly") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.FlatShadingOnly) });
                    menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["PointCloud"], null, OnToothPartListEvents, "PointCloud") { Tag = parts, CheckState = CheckStateConfigurator(parts, (x) => x.PointCloud) });
                }
            }

            {
                if (parts != null)
                {
                    // Overlay texture parts are ignored here. The entry appears if any other part
                    // has a non-null Show2DTexturing. It is checked when every part either has
                    // Show2DTexturing not equal to false (null or true) or is an overlay texture.
                    if (parts.Any(p => p.Show2DTexturing != null && (!(p is ToothPart) || (p as ToothPart).PartType != ToothPartType.OverlayTexture)))
                    {
                        var t = new ToolStripMenuItem(ConfigBase.Translation["TextureColorEnabled"], null, OnToothPartListEvents, "TextureColorEnabled") { Tag = parts, Checked = parts.All(p => p.Show2DTexturing != false || ((p is ToothPart) && ((p as ToothPart).PartType == ToothPartType.OverlayTexture))) };
                        menuItems.Add(t);

                        t.DropDownItems.Add(new ToolStripLabel(ConfigBase.Translation["ActionButton.ColorScan.LightInfluence"], null, false, null, "ActionButton.ColorScan.LightInfluence"));
                        // The light influence levels act only on parts whose light influence users
                        // may change, so the submenu label can show while some textured parts are
                        // left out of the data.
                        var relevantParts = parts.Where(p => p.Show2DTexturing != null && p.TextureLightInfluenceUserChangable && (!(p is ToothPart) || (p as ToothPart).PartType != ToothPartType.OverlayTexture)).ToList();
                        // Five levels of 0%, 25%, 50%, 75% and 100%, each stored as i/4. A level
                        // is checked when some part's value lies in (i-1)/4 exclusive to i/4
                        // inclusive. For example, 0.6 checks 75% (i=3). A missing value counts as
                        // 1 and checks 100%. Parts with different values can check several levels.
                        for (int i = 0; i < 5; i++)
                        {
                            var str = (i * 25) + "%";
                            var cItem2 = new ToolStripMenuItem(str, null, OnToothPartListEvents, str);
                            foreach (var vObj in relevantParts)
                            {
                                var vObjTLI = vObj.GetMeshData_Double("TextureLightInfluence") ?? 1;
                                if (vObjTLI <= i / 4d && vObjTLI > (i - 1) / 4d)
                                {
                                    cItem2.Checked = true;
                                    break;
                                }
                            }

                            // The Tag bundles the affected parts with the target fraction, so the
                            // handler gets both from the clicked item.
                            cItem2.Tag = new TextureLightInfluenceData(relevantParts, i / 4d);
                            t.DropDownItems.Add(cItem2);
                        }
                    }
                }
            }

            if ((menuItems.Count > 0) && ((menuItems[menuItems.Count - 1] is ToolStripSeparator) == false))
                menuItems.Add(new ToolStripSeparator());

            // The info entries below are driven only by the flags collected in the scans above,
            // and use the restricting teeth as their Tag when these are given.
            if (teethHaveLibraryModel)
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ModelCreatorLibrary"], null, OnToothPartListEvents, "ModelCreatorLibraryInfo")
                {
                    Tag = toothRestriction == null ? parts : toothRestriction,
                    Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold
                });
            }

            if (teethHaveImplants)
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ImplantLibrary"], null, OnToothPartListEvents, "ImplantConfigInfo")
                {
                    Tag = toothRestriction == null ? parts : toothRestriction,
                    Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold
                });
            }

            if (teethHaveReconstructions)
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["LibraryModel"], null, OnToothPartListEvents, "LibraryModelInfo")
                {
                    Tag = toothRestriction == null ? parts : toothRestriction,
                    Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold
                });
            }

            if (teethHaveToothColors)
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ToothColorName"], null, OnToothPartListEvents, "ToothColorName") { Tag = toothRestriction == null ? parts : toothRestriction });
            }

            if (teethHaveReconstructionsWithMaterial)
            {
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ShowMaterialName"], null, OnToothPartListEvents, "ShowMaterialName") { Tag = toothRestriction == null ? parts : toothRestriction });
            }

            // The scan plugin line has no click handler and serves only as a bold label listing
            // the joined plugin names.
            if (String.IsNullOrEmpty(scanPluginsText) == false)
                menuItems.Add(new ToolStripMenuItem(ConfigBase.Translation["ScanDataPlugin"] + ":" + scanPluginsText) { Tag = parts, Font = SolverenToolStripRenderer.DefaultMenuItemFontHeadlineBold });

            if ((menuTeeth != null && menuTeeth.Count > 0) || toothRestriction != null)
            {
                // Restricting teeth take priority over menuTeeth. The first of them decides,
                // through its jaw, whether the selection toggle is offered at all.
                List<Tooth> relevantTeeth = toothRestriction != null ? toothRestriction : menuTeeth;
                var tooth = relevantTeeth[0];

                if (tooth.Jaw.ToothSelectionDisabled == false)
                {
                    if ((menuItems.Count > 0) && ((menuItems[menuItems.Count - 1] is ToolStripSeparator)==false) )
                    {
                        menuItems.Add(new ToolStripSeparator());
                    }

                    // Starts from the first tooth's state. Without a restriction, any menu tooth
                    // that differs turns the value to null (mixed). For example, [true,false]
                    // gives "ToothSelectedMixed", unchecked. With a restriction, only the first
                    // restricting tooth is read.
                    bool? toothSelectionValue = tooth.Selected;
                    if (menuTeeth != null && toothRestriction == null)
                    {
                        foreach (var t in menuTeeth)
                        {
                            if (t.Selected != toothSelectionValue.Value)
                            {
                                toothSelectionValue = null;
                                break;
                            }
                        }
                    }

                    // The chosen key serves as the translated text, as the item name and, through
                    // the checked flag, as the state shown.
                    var toolTip = toothSelectionValue == null ? "ToothSelectedMixed" : (toothSelectionValue.Value == true ? "ToothSelectedOn" : "ToothSelectedOff");
                    var item = new ToolStripMenuItem(ConfigBase.Translation[toolTip], null, OnToothPartListEvents, toolTip) { Checked = toothSelectionValue == true, Tag = toothRestriction == null ? parts : toothRestriction };
                    menuItems.Add(item);
                }
            }

            // The final entry and the display both depend on the first part's viewer. If that
            // viewer disables context menus, the menu is built but never shown.
            if (parts != null && parts.Count > 0 && parts[0].Viewer.ContextMenusDisabled == false)
            {
                var item = new ToolStripMenuItem(ConfigBase.Translation["ShowRealContextMenu"], null, OnToothPartListEvents, "ShowRealContextMenu")
                {
                    Tag = parts
                };
                menuItems.Add(item);

                if (cMenu.Items.Count > 0)
                {
                    // Both the menu Tag set from the restriction and the call to ShowContextMenu
                    // run inside an HourGlassHolder scope, which is disposed once ShowContextMenu
                    // returns.
                    using (new HourGlassHolder())
                    {
                        if (toothRestriction != null)
                            cMenu.Tag = toothRestriction;
                        parts[0].Viewer.ShowContextMenu(cMenu);
                    }
                }
            }
        }
    }
}
