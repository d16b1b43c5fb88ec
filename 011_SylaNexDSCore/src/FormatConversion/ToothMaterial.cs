using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using System;

namespace SylaNex.DSCore.FormatConversion
{
	/// <summary>
	/// Helper class to manage if a service mapping with a restoration type, material and parameter could be identified.
	/// For successful identifications, IsResolved will be <c>true</c>, if <c>false</c>, Warning message can explain why.
	/// </summary>
	public class ToothMaterial
	{
		/// <summary>
		/// Both arguments are checked for null, so a result from here always has IsResolved true. A
		/// warning may still accompany it.
		/// </summary>
		public static ToothMaterial Resolved(WorkType workType, WorkDefinition material, string warning = null)
		{
			ArgumentNullException.ThrowIfNull(workType);
			ArgumentNullException.ThrowIfNull(material);

			return new ToothMaterial(workType, material, warning);
		}

		/// <summary>
		/// Both values stay null, so IsResolved is always false and Warning carries the reason.
		/// </summary>
		public static ToothMaterial NoMatchFound(string warning)
		{
			return new ToothMaterial(null, null, warning);
		}

		/// <summary>
		/// The constructor is private, so the two factories are the only way to create an instance.
		/// </summary>
		private ToothMaterial(WorkType workType, WorkDefinition material, string warning)
		{
			WorkType = workType;
			Material = material;
			Warning = warning;
		}

		public WorkType WorkType { get; }
		public WorkDefinition Material { get; }

		/// <summary>
		/// Warning message applicable if IsResolved == false
		/// </summary>
		public string Warning { get; }

		public bool IsResolved => WorkType != null && Material != null;
	}
}
