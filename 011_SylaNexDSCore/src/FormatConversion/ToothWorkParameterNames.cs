namespace SylaNex.DSCore.FormatConversion
{
	/// <summary>
	/// Names of known tooth work parameters used in conversion.
	/// </summary>
	internal static class ToothWorkParameterNames
	{
		/// <summary>
		/// Number ot additional scans on abutment
		/// </summary>
		public const string AbutmentAdditionalScans = "ScanAbutmentScan";

		/// <summary>
		/// The constant value equals its name, unlike most other entries here.
		/// </summary>
		public const string AbutmentCutScrewChannelAlsoThroughSuperstructureMode = "AbutmentCutScrewChannelAlsoThroughSuperstructureMode";

		/// <summary>
		/// Material of the abutment.
		/// </summary>
		public const string AbutmentMaterial = "MaterialAbutment";

		public const string BarMaterial = "MaterialBar";

		public const string DesignBar = "BarDesignMode";
		/// <summary>
		/// This is the numeric value for the DesignBar parameter. It is a double, unlike the string
		/// constants around it.
		/// </summary>
		public const double DesignBar_YesWizard = 2;

		public const string ImplantType = "ImplantType";
		public const string ImplantType_CustomAbutment = "CustomAbutment";

		/// <summary>
		/// Implant type screw retained.
		/// </summary>
		public const string ImplantType_ScrewRetained = "WithoutAbutment";
	}
}
