/*
 * Brings meshes into the add/remove-mesh processor from two sources: tooth parts or files passed
 * to Load, and files dropped onto the window. Both paths end in the Load(LoadParams) overload,
 * which gets either parts that are already loaded or a scene file name. Dropped scene files take
 * precedence over mesh files. Mesh files are grouped by the part type they request and loaded
 * group by group, with SelectedPartType switched before each group.
 */
using DentalBaseDotNet;
using DentalConfig;

using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels;
using Welnodor.WebPortalClient;
using Grpc.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static DentalProcessorControls.AddRemoveMeshProcessorControl;
using static System.Windows.Forms.DataFormats;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using ThreeImageViewScene = DentalData.Scene;

namespace DentalProcessorControls
{
  public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
  {
    /// <summary>
    /// Dispatches on T at run time, and any type other than ViewerObject or FileInfo is ignored.
    /// Because the method is async void, callers cannot await the load.
    /// </summary>
    public async void Load<T>(IList<T> loadableFiles)
    {
      if (typeof(T) == typeof(ViewerObject))
      {
        List<ToothPart> loadedParts = new List<ToothPart>();
        var selectedPartType = SelectedPartType;

        // Every item must really be a ToothPart, otherwise Cast throws InvalidCastException while
        // ToList enumerates the list.
        var loadableParts = loadableFiles.Cast<ToothPart>().ToList();
        foreach (var loadablePart in loadableParts)
        {
          // Each source part is copied into a new part of the currently selected type in this
          // control's scene. Only these copies go into the loaded list.
          ToothPart createdPart = new ToothPart(selectedPartType, GetScene());
          createdPart.CopyMeshFrom(loadablePart);
          createdPart.SetMeshData_FromMesh(loadablePart);
          createdPart.FileName = loadablePart.FileName;
          createdPart.NameOverrideForDisplay = loadablePart.Name;
          loadedParts.Add(createdPart);
        }
        await Load(new LoadParams { in_out_alreadyLoadedParts = loadedParts, loadedFromScene = true });
        // After the load, the display name override is reset to each part's own Name, replacing
        // the source name that was used while loading.
        foreach (var l in loadedParts)
        {
          l.NameOverrideForDisplay = l.Name;
        }
      }
      else if (typeof(T) == typeof(FileInfo))
      {
        var scene = GetScene();

        var filenames = loadableFiles.Cast<FileInfo>().Select(fi => fi.FullName);
        var loadedParts = await scene.LoadToothPartsByFileNamesAsync(ConfigBase.Translation.StringFormat("AddRemoveMeshLoadMesh", ConfigBase.Translation[SelectedPartType.ToString()]),
          SelectedPartType, filenames.ToArray(), true, AsyncAwaitHelper);
        await Load(new LoadParams { in_out_alreadyLoadedParts = loadedParts });
      }
    }

    public async void SetupForDragAndDropFunctionality(IList<DragDropInfo> dragDropInfos)
    {
      // The extension comparison ignores case, so ".DentalCAD" also matches.
      var sceneDdInfos = dragDropInfos.Where(ddInfo => ddInfo.FileInfo.Extension.ToLowerInvariant() == ".dentalcad"
        || ddInfo.FileInfo.Extension.ToLowerInvariant() == ".implantplanningscene");
      // When any scene file is dropped, only the first one is loaded and all other dropped files
      // are ignored. Its part type replaces the selection only when a non-default type was
      // requested.
      if (sceneDdInfos.Count() > 0)
      {
        if (sceneDdInfos.First().LoadAsPartType != default(ToothPartType))
          SelectedPartType = sceneDdInfos.First().LoadAsPartType;
        await Load(new LoadParams { in_filenameOrNull = sceneDdInfos.First().FileInfo.FullName });
      }
      else
      {
        var scene = GetScene();


        // For example, three files where two request type A and one requests type B make two
        // groups. That means two loads, each with its own progress title.
        var dragDropInfosPerPartType = dragDropInfos.GroupBy(ddInfos => ddInfos.LoadAsPartType);
        foreach (var ddInfo in dragDropInfosPerPartType)
        {
          var filenames = ddInfo.Select(ddInfo => ddInfo.FileInfo.FullName);
          var loadAsPartType = ddInfo.First().LoadAsPartType;
          SelectedPartType = loadAsPartType;
          // The jaw is asked for, once per group, only while the load button is disabled but jaw
          // selection is enabled.
          if ((!buttonLoad.IsEnabled) && cbJawSelection.IsEnabled)
          {
            List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>(2)
            {
              new MultiMessageBoxItemData(ConfigBase.Translation["AddRemoveMesh.DragDrop.SelectJaw.Upper"], null, ConfigBase.Icon["AddRemoveMesh.UpperJaw"]),
              new MultiMessageBoxItemData(ConfigBase.Translation["AddRemoveMesh.DragDrop.SelectJaw.Lower"], null, ConfigBase.Icon["AddRemoveMesh.LowerJaw"])
            };

            var res = MultiMessageBox.Show(ConfigBase.Translation["AddRemoveMesh.DragDrop.SelectJaw"], ConfigBase.Translation["AddRemoveMesh.DragDrop.SelectJaw.Description"],
              items, MessageBoxImage.Question);
            // Index 0 is the first item, the upper jaw. Any other result selects the lower jaw.
            if (res == 0)
            {
              SelectedJawType = JawType.UPPER;
            }
            else
            {
              SelectedJawType = JawType.LOWER;
            }
          }
          var title = ConfigBase.Translation.StringFormat("AddRemoveMeshLoadMesh", ConfigBase.Translation[loadAsPartType.ToString()]);
          var loadedParts = await scene.LoadToothPartsByFileNamesAsync(title, loadAsPartType, filenames.ToArray(), true
              , AsyncAwaitHelper);
          await Load(new LoadParams { in_out_alreadyLoadedParts = loadedParts });
        }
      }
    }
  }
}
