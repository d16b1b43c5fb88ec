/*
 * Turns a tooth shade property value into one translated shade note for the affected teeth. Each
 * call returns an empty list for a null value and exactly one note otherwise. Mapping data is
 * loaded once, in the static constructor, from the configuration file provider. If that load
 * fails, the type initializer throws, and the class stays unusable for the rest of the process.
 */
using DentalConfig;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaNex.DSCore.FormatConversion
{
	public sealed class ToothShadesToNotesConverter : IPropertyToNotesConverter
    {
		private readonly ITranslationProvider _translations;
		private static readonly ImportMappings _importMappings;

		static ToothShadesToNotesConverter()
		{
			_importMappings = LoadMappingInformation();
		}

        public ToothShadesToNotesConverter()
        {
            _translations = ConfigBase.Translation;
        }

        /// <summary>
        /// A non-string value gets a could-not-determine note, and the marker SHADE_OTHER gets a
        /// custom-shade note. Any other string is mapped through the import mappings, and the raw
        /// value is kept when no mapping exists, so an unmapped "X1" is reported as "X1".
        /// </summary>
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            List<AddToNotesResult> lst = new List<AddToNotesResult>();
            if (value == null)
            {
                return lst;
            }
            string propertyValue = value as string;
            if (propertyValue == null)
            {
                lst.Add(new AddToNotesResult
                {
                    AffectedTeeth = affectedTeeth,
                    Attribute = attribute,
                    Message = _translations.StringFormat("ScanImport06.Notes.General.Shade", _translations["ScanImport06.CaseImport.CouldNotDetermineToothShade"])
                });

                return lst;
            }

            if (propertyValue == "SHADE_OTHER")
            {
                lst.Add(new AddToNotesResult
                {
                    AffectedTeeth = affectedTeeth,
                    Attribute = attribute,
                    Message = _translations.StringFormat("ScanImport06.Notes.General.Shade", _translations["ScanImport06.CaseImport.UseCustomToothShade"])
                });

                return lst;
            }

            string shadeName = _importMappings.GetToothShade(propertyValue) ?? propertyValue;
            lst.Add(new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Attribute = attribute,
                Message = _translations.StringFormat("ScanImport06.Notes.General.Shade", shadeName)
            });
            return lst;
        }

		private static ImportMappings LoadMappingInformation()
		{
			var provider = new ConfigFileMappingProvider();
			var mappingResult = provider.GetMapping();

			if (!mappingResult.Success)
			{
				// Only the first reported error becomes the inner exception; if there are none,
				// the inner exception is null.
				throw new InvalidOperationException("No mapping information found.", mappingResult.Errors.FirstOrDefault());
			}
			return mappingResult.Result;
		}
    }
}
