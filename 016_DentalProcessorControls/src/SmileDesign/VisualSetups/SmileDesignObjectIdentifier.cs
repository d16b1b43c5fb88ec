using System;
using System.Xml.Serialization;
using DentalData;
using DentalProcessorControls.SmileDesign.Models;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// Names the parts a preset targets: a tooth part type or one of the smile design's own roles
    /// (the smile photo, the retracted photo, the mouth), by its name.
    /// </summary>
    public class SmileDesignObjectIdentifier
    {
        [XmlAttribute]
        public string Identifier { get; set; }

        /// <summary>
        /// The XML serializer needs a parameterless constructor; the identifier then comes from the
        /// attribute.
        /// </summary>
        public SmileDesignObjectIdentifier()
        {
        }

        public SmileDesignObjectIdentifier(SmileDesignPartType type)
        {
            Identifier = type.ToString();
        }

        public SmileDesignObjectIdentifier(ToothPartType type)
        {
            Identifier = type.ToString();
        }

        public bool IsTarget(ToothPart part)
        {
            if (part == null || Identifier == null)
                return false;
            // Role names are tried first. A role that no case below handles falls through to the
            // tooth part type check.
            if (Enum.TryParse(Identifier, out SmileDesignPartType role))
            {
                SmileDesignModel model = SmileDesignModel.Instance;
                // Without a model, a role identifier matches nothing and is not tried as a tooth
                // part type.
                if (model == null)
                    return false;
                switch (role)
                {
                    case SmileDesignPartType.Smile: return part == model.SmileImage;
                    case SmileDesignPartType.Retracted: return part == model.RetractedImage;
                    // This role matches either photo.
                    case SmileDesignPartType.RetractedOrSmile: return part == model.SmileImage || part == model.RetractedImage;
                    case SmileDesignPartType.Mouth: return part == model.MouthPart;
                }
            }
            // This compares by type, so every part of that type matches, not one particular part.
            return Enum.TryParse(Identifier, out ToothPartType type) && part.PartType == type;
        }

        public SmileDesignObjectIdentifier Clone() => new SmileDesignObjectIdentifier { Identifier = Identifier };
    }
}
