using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Unicode;
using System.Windows;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>
    ///  Processor and control used for granular data loading and processing workflow 
    ///  for arch scanner,...
    ///  If you want to load reconstruction and scan inside the app you are at the right control...
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
    {
        /// <summary>
        /// Enumerates possible jaw types used to describe the relation
        /// between anatomic parts.
        /// </summary>
        public class JawType
        {
            /// <summary>
            /// Maxilla
            /// </summary>
            public static readonly JawType UPPER = new JawType("Jaw.Upper");  // jaw bone above the teeth that holds the upper teeth in the mouth 

            /// <summary>
            /// Mandibel
            /// </summary>
            public static readonly JawType LOWER = new JawType("Jaw.Lower");  // jaw bone below the teeth that holds the lower teeth in the mouth 

            /// <summary>
            /// Both
            /// </summary>
            public static readonly JawType BOTH = new JawType("Jaw.Both");

            /// <summary>
            /// jaw type string, either Jaw.Upper, Jaw.Lower or Jaw.Both
            /// </summary>
            public string Name { get; set; } = null;

            /// <summary>
            /// Description falls back to the translation of Name whenever no text of its own is
            /// stored, so setting it to null or "" restores the translated text; with Name also
            /// null it returns "". For example, Name "Jaw.Upper" with no Description gives
            /// ConfigBase.Translation["Jaw.Upper"].
            /// </summary>
            string _Description;
            /// <summary> 
            /// description of jawtype for GUI, result is english string formatted for display, currentUICulture-dependent translation - providable via configuration language support
            /// </summary>
            public string Description { get { return _Description != null && _Description.Length > 0 ? _Description : Name == null ? "" : ConfigBase.Translation[Name]; } set { _Description = value; } } // e.g. Jaw.Upper translates to Upper Jaw string in the GUI


            /// <summary>
            /// Only Name is set, so Description keeps following the translation until text is
            /// assigned to it.
            /// </summary>
            public JawType(string name) { Name = name; }
        }

        #region CorrectJawRelationProcessor related code
        /// <summary>
        /// The processor is created together with the control, and this property has no setter.
        /// </summary>
        public CorrectJawRelationProcessor CorrectJawRelationProcessor { get; } = new();
        #endregion

        #region VirtualGingivaWithToothDeformer related code
        /// <summary>
        /// opt in for VirtualGingivaWithToothDeformer.
        /// this is a special case since it needs only a single model, not pre post op or upper lower or generic visualization as is the default, 
        /// and the weak dependency to other processors
        /// </summary>
        void InitializeVirtualGingivaWithToothDeformer()
        {
            this.CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerInitialize(true);
        }
        #endregion

        #region Mesh coordinate system visualization code
        /// <summary>
        /// The fields start at their default values: the zero value of AxisVisualizationType and
        /// false for every flag.
        /// </summary>
        private class AxisVisualizationState
        {
            /// <summary>
            /// last selection of axes visualization type
            /// </summary>
            public AxisVisualizationType LastAxisVisualizationType;

            /// <summary>
            /// last selection of showing the legend of the coordinate axes visualization in 3D
            /// </summary>
            public bool LastAxisVisualizationShowLegendIn3D;

            /// <summary>
            /// last selection of showing text object vor the axis visualization
            /// </summary>
            public bool LastAxisVisualizationShowTextObject = false;

            /// <summary>
            /// last selection of showing cast shadows of the axis visualization
            /// </summary>
            public bool LastAxisVisualizationShowCastShadow = false;
        }

        /// <summary>
        /// Automatic coordinate system visualization (usually at origin of the scene).
        /// </summary>
        public class CoordinateSystemVisualizer : IDisposable
        {
            // List to manage the arrows
            private List<ArrowObject> arrows = new List<ArrowObject>();

            // Constructor
            public CoordinateSystemVisualizer()
            {
            }
            /// <summary>
            /// Draws three unit-length axis arrows starting at location. The parameterless
            /// constructor draws none, and arrows then appear only after UpdateChanged.
            /// </summary>
            public CoordinateSystemVisualizer(Viewer viewer, Vec3 location)
            {
                // Define locations for each axis and add them to the viewer
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisX, System.Drawing.Color.Red));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisY, System.Drawing.Color.Green));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisZ, System.Drawing.Color.Blue));
            }

            public void UpdateChanged(Viewer viewer, Vec3 location)
            {
                // Each arrow is disposed before Clear, because once the list is cleared the old
                // arrows can no longer be reached to dispose them.
                arrows.ForEach(a => a.Dispose());
                arrows.Clear();
                // The arrows are rebuilt rather than moved, in the same X red, Y green, Z blue
                // order as the constructor. Each is one unit long from location, so location
                // (10,0,0) gives an X arrow ending at (11,0,0).
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisX, System.Drawing.Color.Red));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisY, System.Drawing.Color.Green));
                arrows.Add(viewer.AddArrowMarker(location, location + Vec3.AxisZ, System.Drawing.Color.Blue));
            }

            // Dispose method to clean up arrows
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// The disposing flag is not read, so both paths release the arrows. A second call
            /// finds an empty list and does nothing, which makes repeated Dispose calls harmless.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
                arrows.ForEach(a => a.Dispose());
                arrows.Clear();
            }
        }
        #endregion

        #region LoadParams 
        /// <summary>
        /// The parameters for loading a toothmodel; in_, out_ or in_out_ prefixes 
        /// indicate wether the parameter has input, output or both specialities.
        /// In other words, in_ prefixed params load requests for data while
        /// out... holds replies loaded data.
        /// </summary>
        private class LoadParams
        {
            /// <summary>
            /// filename of file that ist loaded (could be single file, zip file).
            /// could be a special id for implant scene building instructions
            /// if the check on file header signature succeeds.
            /// </summary>
            public string in_filenameOrNull = null;

            /// <summary>
            /// reference function storage that is already loaded; e.g. parts on the source board
            /// this function may contain the newly loaded parts after loading is done
            /// this function is used to find already loaded objects matching; see PartFinder(..) for more details
            /// </summary>
            public List<ToothPart> in_out_alreadyLoadedParts = null;

            /// <summary>
            /// use some offset for tooth position based on tooth number, 
            /// e.g. if we want to load stl into file, offset is needed between teeth since linear transformation for tooth 
            /// is not yet available / not yet read from the corresponding construction info file by the algorithm which exchanges tooth meshes ...
            /// </summary>
            public bool placePartPerTooth = false;

            /// <summary>
            /// use this flag to exchange the respective (application code chosen) and not rough automatically chosen jaw configuration in the file
            /// </summary>
            public bool? asUpperJaw = null;  // null means auto-determined; by file name, tooth with number < 20

            /// <summary>
            /// This flag is to cause processor to potentially cumbersome offer creation of one single 
            /// instance of ToothPart for multiple UCSF found elements while loading.
            /// </summary>
            public bool offerCombineMultipleParts = true;

            /// <summary>
            /// filter files (when selecting by dialog) by extension registed vor processor in addition to default filter
            /// </summary>
            public bool overrideByAdditionalExtensionFilter = false;

            /// <summary>
            /// should processor try to decide by file/tooth naming (e.g. UL-1-13-15 is upper left)
            /// or should processor ask user about combining the multiple parts into one (e.g. toothmodels of type UCSF)
            /// </summary>
            public bool? combineMultiplePartsWithoutAsking = null;

            /// <summary>
            /// also load a constructioninfo file of type registration info (implant planning scene) for inspecting toothmodel feautures in two dimensions
            /// </summary>
            public bool allowReadingMatrixFromConstructionInfo = true;

            /// <summary>
            /// This is true by default, so the user is asked unless a caller turns it off.
            /// </summary>
            public bool askUserAboutMeshCoordinateSystemElseAssimeLikeInScne = true;

            /// <summary>
            /// ask whether to exchange the existing, or to add another part?
            /// </summary>
            public bool askToExcahngeIfAlredyExist = true;

            /// <summary>
            /// Defaults to false, meaning a file load and not a scene load, unless the caller sets
            /// it.
            /// </summary>
            public bool loadedFromScene = false;
        } // LoadParams
        #endregion

        #region Self test related
        /// <summary>
        /// addded for the AddRemoveMesh processpor, because it has wide spread of functions, so you know how many different commands and 
        /// concepts are widely spread in this size of application code base ...
        /// 
        /// This enum controls whether only create dicom (generate new processor instance), evalute scene, and if already evaluated open bone control etc.; 
        /// or if we have scene aith all processors in the step already evaluated, so load next scene and test the next processor.
        /// addded for the AddRemoveMesh processpor, because it has wide spread of functions, so you know how many different commands and 
        /// concepts are widely spread in this size of application code base ...
        /// </summary>
        public class SelfTestDataTokenAddRemoveMesh : SelfTestDataToken
        {
            /// <summary>
            /// Sets the test defaults: the LoadAll plan, loading the scene from file and closing
            /// the selection control. Without this constructor both flags would stay false.
            /// </summary>
            public SelfTestDataTokenAddRemoveMesh() : base()
            {
                TestPlan = TestPlanEnum.LoadAll;
                this.LoadSceneFromFileElseCopyExisting = true;
                this.CloseSelectLoadedFilesFromSceneControl = true;
            }
            /// <summary>
            /// This function can be used as a success condition for a selftest that uses the data token
            /// it is a good idea to use a data token per test case if nececcary (e.g. contrary to the processor itself)
            /// but not a hard requirement. This function is just a helper fo writing log entries.
            /// </summary>
            public void SetLogEntryParams(JawType jawType, ToothPartType partType, bool failureCondition)
            {
                // All three values are overwritten on every call without checks, so jawType may be
                // null here and stays null in the token.
                JawType = jawType;
                ToothPartType = partType;
                LogEntryFailureCondition = failureCondition;
            }


            #region properties
            /// <summary>
            /// chose which test 
            /// </summary>
            public enum TestPlanEnum
            {
                /// <summary>
                /// Will load multiple different parts from various evaluated tooth configuration scenes, 
                /// evalutate the results of the CorrectJawRelationProcessor and OcclusionProcessorResult for all the different combinations.
                /// </summary>
                LoadAll,

                /// <summary>
                /// Will load a prepraration scan (anatomical part, which is true terminology?) 
                /// from evaluated tooth configuration scenes for case preparation (e.g. prepreparartion lower and upper, 
                /// antagonist lower/upper or both anatomics, prepreparted rescan jaw lower and upper, 
                /// prepreparted rescan of antagonist lower and upper or both, ...),... , from the wide spread of 
                /// possibilities.
                /// </summary>
                LoadAnatomicParts,
            }

            /// <summary>
            /// test duty / purpose from enum above
            /// </summary>
            public TestPlanEnum TestPlan { get; set; } = TestPlanEnum.LoadAll;

            /// <summary>
            /// for which jaw we want to perform the test plan
            /// </summary>
            public JawType JawType { get; set; }

            /// <summary>
            /// tooth part type to be located
            /// </summary>
            public ToothPartType ToothPartType { get; set; }

            /// <summary>
            /// The constructor sets this to true, so a new token loads the scene from file.
            /// </summary>
            public bool LoadSceneFromFileElseCopyExisting { get; set; }

            /// <summary>
            /// The constructor sets this to true for every new token.
            /// </summary>
            public bool CloseSelectLoadedFilesFromSceneControl { get; set; }
            #endregion
            /// <summary>
            /// This field stays null until a caller assigns it, and invoking it while null throws a
            /// NullReferenceException.
            /// </summary>
            public Func<DentalToolWindow> ShowAddRemoveMeshProcessorControl;

            /// <summary>
            /// Chains to the parameterless constructor so the defaults are in place before the
            /// scenario id is stored.
            /// </summary>
            public SelfTestDataTokenAddRemoveMesh(int id) : this()
            {
                // The id is set after the defaults and is not changed by them.
                base.TestScenarioID = id;
            }
        } // class SelfTestDataTokenAddRemoveMesh
        #endregion
    }
} // ns
