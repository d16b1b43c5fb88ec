/*
 * A processor that modifies only scan data and names its view model type as a string. It can
 * rotate the parts it modifies about the world Z axis.
 */
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;

namespace DentalProcessors.Models;

public class MVVMProcessor : IProcessor, IMVVMProcessor
{
	public MVVMProcessor()
	{
		ControlTypeName = "DentalProcessors.ViewModels.MVVMProcessorViewModel, DentalProcessors.ViewModels";
	}

	public override List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ref int priority)
	{
		return base.GetApplicableTeeth(tryTeeth, ref priority);
	}

	public override ToothPartTypeCollection GetModifiedParts()
	{
		return ToothPartTypeCollection.ScanData;
	}

	/// <summary>
	/// Multiplies each part's MatrixToWorld by a rotation of degree about Z through the origin;
	/// null entries are skipped.
	/// </summary>
	public void RotateScandata(double degree)
	{
		foreach (var part in this.GetAllPartsToModify(true))
		{
			if (part != null)
			{
				part.MatrixToWorld *= Matrix4.Rotation(Vec3.AxisZ,degree,new Vec3(0,0,0));
			}
		}
	}
}
