/*
 * Groups an optional upper and lower denture into one DENTURE_SET treatment info. The affected
 * jaw, the subgroups and the tooth numbers are all derived from which of the two dentures is
 * present. Mapping names are built from the denture type, so a type-specific mapping comes before
 * the generic one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EnumerableExtensions;
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreDentureSet : IDSCoreTreatmentInfo
    {
        [DataMember(Name = "lowerJawDenture")]
        public DSCoreLowerJawDenture LowerJawDenture { get; set; }

        [DataMember(Name = "upperJawDenture")]
        public DSCoreUpperJawDenture UpperJawDenture { get; set; }

        /// <summary>
        /// Both dentures present gives Both, only one gives that jaw, and neither gives None.
        /// </summary>
        public Jaw Jaw
        {
            get
            {
                var jaw = Jaw.None;
                if (LowerJawDenture != null && UpperJawDenture != null)
                {
                    jaw = Jaw.Both;
                }
                else if (LowerJawDenture != null)
                {
                    jaw = Jaw.Lower;
                }
                else if (UpperJawDenture != null)
                {
                    jaw = Jaw.Upper;
                }

                return jaw;
            }
        }

        public string GetServiceName()
        {
            return "DENTURE_SET";
        }

        public IList<string> GetPossibleMappingNames()
        {
            // The lower denture's type wins when both exist; the upper one is used only if the
            // lower denture is missing or has a null type.
            var dentureType = LowerJawDenture?.Type ?? UpperJawDenture?.Type;
            var mappingNames = new List<string>();
            if (!string.IsNullOrEmpty(dentureType))
            {
                // For type X the result is DENTURE_SET__X then DENTURE_SET, most specific first;
                // an empty type leaves only DENTURE_SET.
                mappingNames.Add(GetServiceName() + "__" + dentureType);
            }

            mappingNames.Add(GetServiceName());
            return mappingNames;
        }

        public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
        {
            var values = new List<IDSCoreTreatmentInfo>();
            // Upper comes before lower here, the reverse of the order in GetToothNumbers.
            if (UpperJawDenture != null)
            {
                values.Add(UpperJawDenture);
            }

            if (LowerJawDenture != null)
            {
                values.Add(LowerJawDenture);
            }

            return values;
        }

        public List<int> GetToothNumbers()
        {
            var toothNumbers = new List<int>();

            // ToothRange is a non-nullable enum, so this lifted comparison is false only when the
            // denture itself is null.
            if (LowerJawDenture?.ToothRange != null)
            {
                var lowerJawToothNumbers = LowerJawDenture.GetToothNumbers();
                toothNumbers.AddRange(lowerJawToothNumbers);
            }

            if (UpperJawDenture?.ToothRange != null)
            {
                var upperJawToothNumbers = UpperJawDenture.GetToothNumbers();
                toothNumbers.AddRange(upperJawToothNumbers);
            }

            return toothNumbers;
        }

        public bool IsJawBasedRestoration()
        {
            return true;
        }

        public Jaw GetAffectedJaw()
        {
            return Jaw;
        }
    }
}
