/*
 * Maps a reconstruction type to a legend label and colour by querying the translation and colour
 * providers with keys built from the enum name.
 */
using DentalData;
using DentalConfig;
using System.Drawing;

namespace DentalProcessors.ViewModels.Service
{
  internal class ToothLegendService : IToothLegendService
  {
    internal ITranslationProvider TranslationProvider { get; }
    internal IColorProvider ColorProvider { get; }

    public ToothLegendService(ITranslationProvider translationProvider, IColorProvider colorProvider)
    {
      TranslationProvider = translationProvider;
      ColorProvider = colorProvider;
    }

    public string GetReconstructionDisplayName(ReconstructionType type)
    {
      // displayName starts as the enum name and is passed by ref; the "<type>.ReconstructionType"
      // key is tried first, then the bare name, e.g. Implant tries "Implant.ReconstructionType"
      // and then "Implant".
      string displayName = type.ToString();
      if (TranslationProvider.TryTranslate(type.ToString() + ".ReconstructionType", ref displayName))
      {
        return displayName;
      }
      TranslationProvider.TryTranslate(type.ToString(), ref displayName);
      return displayName;
    }

    public Color GetReconstructionColor(ReconstructionType type)
    {
      // These two placeholder types get black without any provider lookup.
      if (type == ReconstructionType.NoToothPart || type == ReconstructionType.Undefined)
      {
        return Color.Black;
      }

      // Lookup order is the type's own "<type>.SylaNex" key, then "BarSegment" for ImplantBar,
      // then the AnatomicalCrown colour for Implant. A null colour falls back to white.
      Color? color = null;
      if (ColorProvider.TryGetColor($"{type}.SylaNex", ref color))
      {
        return color ?? Color.White;
      }

      if (type == ReconstructionType.ImplantBar && ColorProvider.TryGetColor("BarSegment.SylaNex", ref color))
      {
        return color ?? Color.White;
      }

      if (type == ReconstructionType.Implant)
      {
        ColorProvider.TryGetColor($"{ReconstructionType.AnatomicalCrown}.SylaNex", ref color);
        return color ?? Color.White;
      }

      // Reached when every lookup failed; returns whatever colour the lookups left, or white if
      // none.
      return color ?? Color.White;
    }
  }
}
