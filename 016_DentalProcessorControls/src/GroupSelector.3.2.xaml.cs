/*
 * Holds static state and helpers of the GroupSelector user control. A dependency property carries
 * the SollaDor state icon, defaulting to the "SollaDorOff" config icon. A small holder pairs
 * viewer objects with a light-influence value. A delegate type covers per-object checks. Static
 * predicates and casts test viewer objects, tooth parts and DICOM scans by type, part-type
 * collection membership or mesh state.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using DentalData.Arithmetics;
using System.Windows.Media.Imaging;
using DentalData.Config;
using DentalData.Utils;
using DentalProcessors;
using DentalConfig.Utils;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaktionslogik für GroupSelector.xaml
	/// </summary>
	public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler
	{
		private delegate bool CheckStateConfiguratorDelegate(ViewerObject vobj);

		/// <summary>
		/// Groups a list of viewer objects with one numeric value. The constructor stores both
		/// references as given.
		/// </summary>
		private class TextureLightInfluenceData
		{
			public double value;
			public List<ViewerObject> vobjs;

			public TextureLightInfluenceData(List<ViewerObject> vobjs_, double value_)
			{
				vobjs = vobjs_;
				value = value_;
			}
		}

		/// <summary>
		/// Until a value is set, the icon shows the "SollaDorOff" state.
		/// </summary>
		public static readonly DependencyProperty SollaDorStateIconProperty = DependencyProperty.Register(nameof(SollaDorStateIcon), typeof(BitmapSource), typeof(GroupSelector),
			new PropertyMetadata(ConfigBase.Icon["SollaDorOff"]));

		private static bool IsDisplayableToothChildOnly(ToothPartType pt) =>
			ToothPartTypeCollection.BiteRegisterParts.Contains(pt);

		private static bool IsNotConstructedPart(ToothPartType pt) => !ToothPartTypeCollection.ConstructedParts.Contains(pt);

		/// <summary>
		/// True only when the tooth has a part from the waxup-anatomic types joined with Esth, and
		/// also a Dentin, Enamel or Margin part.
		/// </summary>
		private static bool IsWaxupEsthAndDesign(Tooth t)
		{
			if (t.GetPartByType(ToothPartTypeCollection.WaxupsAnatomicFirst.Join(ToothPartType.Esth)) == null)
			{
				return false;
			}

			return t.GetPartByType(new ToothPartTypeCollection(
				ToothPartType.Dentin,
				ToothPartType.Enamel,
				ToothPartType.Margin
			)) != null;
		}

		/// <summary>
		/// Returns true when the object is a ToothPart whose part type is in ModelBuilderGingivas.
		/// </summary>
		private static bool IsNonGingivaToothPart(ViewerObject p)
			=> p is ToothPart && ToothPartTypeCollection.ModelBuilderGingivas.Contains((p as ToothPart).PartType);

		/// <summary>
		/// An undetermined (null) result counts as not pre-reduced.
		/// </summary>
		private static bool IsPreReducedThimbleCrown(ToothPart p2)
			=> LoadToothmodelProcessor.IsPrereducedThimbleCrown(p2) ?? false;

		/// <summary>
		/// Accepts mesh objects unless they are shown as outlines.
		/// </summary>
		private static bool CheckVisibilityViewerPart(ViewerObject tp)
			=> tp.IsMeshObject && !tp.Outline;

		private static IEnumerable<ViewerObject> GetChildOfViewerObject(ViewerObject x) => x.ChildObjects;

		private static bool IsDebugAddOutline(ViewerObject x) => x.NameShort == "DebugAddOutline";

		/// <summary>
		/// The as-cast yields null for other types; IsNonNullToothPart filters those out, just as
		/// IsNonNullDicomScan does for AsDicomScan.
		/// </summary>
		private static ToothPart AsToothPart(ViewerObject x) => x as ToothPart;

		private static bool IsNonNullToothPart(ToothPart x) => x != null;

		private static DicomScan AsDicomScan(ViewerObject x) => x as DicomScan;

		private static bool IsNonNullDicomScan(DicomScan x) => x != null;

		private static bool IsToothPart(ViewerObject p) => p is ToothPart;

		private static bool IsViewerObjectWithMeshObject3D(ViewerObject vo) => vo.HasVolumeMeshAsObject3D();
	}
}
