using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace DentalProcessorControls.Testing
{
    /// <summary>
    /// Used to serialize the current view definition to JSON so the configuration can be reused later.
    /// </summary>
    public class SerializableViewDefinition
    {
        public double[,] ViewMatrix { get; set; }

        public double[] ViewCenter { get; set; }

        public double ViewWidth { get; set; }

        public double ViewHeight { get; set; }

        public double ZoomFactor { get; set; }

        public string Name { get; set; }
        public string NameBeforeTranslation { get; set; }
        public int Number { get; set; }
        public int? TypeId { get; set; }
        public SerializablePerspectiveProjectionSettings PerspectiveSettings { get; set; }
    }

    /// <summary>
    /// Used to serialize the perspective projection settings to JSON.
    /// </summary>
    public class SerializablePerspectiveProjectionSettings
    {
        public int ViewMode { get; set; }

        public double HorizontalFov { get; set; }

        public double[] ViewFrustumOffset { get; set; }
    }

    /// <summary>
    /// Serializes and deserializes the current scene view definition and applies it back to the active Welnodor viewer.
    /// </summary>
    public class SceneReorientationService : ISceneReorientationService
    {
        Scene _mScene;
        Jaw _mJaw;
        
        /// <summary>
        /// Initializes the service with the active Welnodor scene data.
        /// </summary>
        public SceneReorientationService(Jaw mJaw, Scene mScene)
        {
            _mScene = mScene;
            _mJaw = mJaw;
        }
        
        #region Conversion
        /// <summary>
        /// Converts a transformation matrix to a simple serializable array.
        /// </summary>
        // Matrix does not support serialization
        double[,] ConvertMatrix4(Matrix4 matrix)
        {
            // Row i, column j goes to [i, j]. ConvertToMatrix4 reads it back in the same order, so
            // a saved matrix round-trips unchanged.
            double[,] flatMatrix = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    flatMatrix[i, j] = matrix[i, j];
                }
            }
            return flatMatrix;
        }
        #endregion
        
        /// <summary>
        /// Serializes the current view definition to a JSON file.
        /// </summary>
        public void SaveCustomViewToFile(string filePath)
        {
            // When the tool is disabled, this returns silently and writes no file.
            if (!ApplicationSettings.SceneReorientationToolEnabled)
            {
                return;
            }
            
            // Only the jaw is checked here. The view definition itself is read from the scene
            // below.
            if (_mJaw == null)
            {
                SolverenNotification.Show("There is no active scene present load a scene and try again.",
                    "Scene Not Present", MessageBoxImage.Error, true);
                return;
            }
            
            // Number, names and type id are replaced in the saved copy only. Every saved file therefore
            // carries Number 0, the file name as both names, and a null TypeId. For example,
            // "C:\views\front.json" saves both names as "front.json".
            ViewDefinition viewDefinition = _mScene.ViewDefinition;

            //Reset saved view-definition data so the loaded definition doesn't conflict with the current scene
            int savedNumber = 0;
            string savedName = Path.GetFileName(filePath);
            string savedNameBeforeTranslation = Path.GetFileName(filePath);
            int? savedTypeId = null;

            // Serialize the view definition data to JSON
            SerializableViewDefinition sdata = new SerializableViewDefinition
            {
                ViewMatrix = ConvertMatrix4(viewDefinition.ViewMatrix),
                ViewCenter = new double[] { viewDefinition.ViewCenter.x, viewDefinition.ViewCenter.y, viewDefinition.ViewCenter.z },
                ViewWidth = viewDefinition.ViewWidth,
                ViewHeight = viewDefinition.ViewHeight,
                ZoomFactor = viewDefinition.ZoomFactor,
                Name = savedName,
                NameBeforeTranslation = savedNameBeforeTranslation,
                Number = savedNumber,
                TypeId = savedTypeId,

                PerspectiveSettings = viewDefinition.PerspectiveSettings == null ? null :
                    new SerializablePerspectiveProjectionSettings
                    {
                        ViewMode = (int)viewDefinition.PerspectiveSettings.ViewMode,
                        HorizontalFov = viewDefinition.PerspectiveSettings.HorizontalFov,
                        ViewFrustumOffset = new double[]
                        {
                            viewDefinition.PerspectiveSettings.ViewFrustumOffset.x,
                            viewDefinition.PerspectiveSettings.ViewFrustumOffset.y,
                            viewDefinition.PerspectiveSettings.ViewFrustumOffset.z
                        }
                    }
            };

            // Newtonsoft.Json writes the two-dimensional matrix as four nested arrays of four
            // values. WriteAllText replaces any existing file. Write errors are not caught here
            // and reach the caller.
            string json = JsonConvert.SerializeObject(sdata, Formatting.Indented);
            File.WriteAllText(filePath, json);
            
            SolverenNotification.Show("Scene orientation successfully serialized to JSON", "Scene Orientation Saved",
                MessageBoxImage.Information, true);
        }

        /// <summary>
        /// Expects at least a 4 by 4 array. A smaller one throws IndexOutOfRangeException.
        /// </summary>
        Matrix4 ConvertToMatrix4(double[,] arr)
        {
            Matrix4 matrix = new();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    matrix[i, j] = arr[i, j];
            return matrix;
        }

        /// <summary>
        /// Deserializes a JSON file and applies the saved view definition to the active scene.
        /// </summary>
        public void LoadCustomViewFromFile(string filePath)
        {
            // When the tool is disabled, this returns silently and leaves the scene unchanged.
            if (!ApplicationSettings.SceneReorientationToolEnabled)
            {
                return;
            }
            
            if (_mJaw == null)
            {
                SolverenNotification.Show("There is no active scene present load a scene and try again.",
                    "Scene Not Present", MessageBoxImage.Error, true);
                return;
            }
            
            // The existence check runs first, so a missing file gives a notice instead of a read
            // exception.
            if (!Path.Exists(filePath))
            {
                SolverenNotification.Show($"The selected file could not be found in {filePath}",
                    "File Not Found", MessageBoxImage.Error, true);
                return;
            }
            
            // The read happens outside the try block, so read errors are not turned into the
            // notice below.
            var json = File.ReadAllText(filePath);

            SerializableViewDefinition sdata;
            try
            {
                // Attempt to deserialize the file's contents.
                sdata = JsonConvert.DeserializeObject<SerializableViewDefinition>(json);
            }
            catch (Exception)
            {
                SolverenNotification.Show("The selected file does not contain a valid Scene View Definition.",
                    "Invalid Scene File", MessageBoxImage.Error, true);
                return;
            }

            // Only the matrix and center are required. Missing numbers default to 0 and missing
            // strings to null. ViewCenter and ViewFrustumOffset must each hold at least three
            // values, or indexing below throws.
            if (sdata?.ViewMatrix == null || sdata.ViewCenter == null)
            {
                SolverenNotification.Show("The selected file does not contain a valid Scene View Definition.",
                    "Invalid Scene File", MessageBoxImage.Error, true);
                return;
            }

            // Reconstruct

            ViewDefinition viewDefinition = new ViewDefinition
            {
                ViewMatrix = ConvertToMatrix4(sdata.ViewMatrix),
                ViewCenter = new Vec3(sdata.ViewCenter[0], sdata.ViewCenter[1], sdata.ViewCenter[2]),
                ViewWidth = sdata.ViewWidth,
                ViewHeight = sdata.ViewHeight,
                ZoomFactor = sdata.ZoomFactor,
                Name = sdata.Name,
                NameBeforeTranslation = sdata.NameBeforeTranslation,
                Number = sdata.Number,
                TypeId = sdata.TypeId,

                PerspectiveSettings = sdata.PerspectiveSettings == null ? null : new ViewDefinition.PerspectiveProjectionSettings
                {
                    ViewMode = (ViewerCamera.ViewMode)sdata.PerspectiveSettings.ViewMode,
                    HorizontalFov = sdata.PerspectiveSettings.HorizontalFov,
                    ViewFrustumOffset = new Vec3(
                        sdata.PerspectiveSettings.ViewFrustumOffset[0],
                        sdata.PerspectiveSettings.ViewFrustumOffset[1],
                        sdata.PerspectiveSettings.ViewFrustumOffset[2])
                }
            };

            // This is the only step that changes the scene. Every earlier return or exception
            // leaves the current view in place.
            _mScene.ViewDefinition = viewDefinition;
        }
    }
}
