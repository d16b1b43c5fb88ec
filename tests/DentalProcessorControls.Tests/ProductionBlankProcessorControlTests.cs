/*
 * Tests how ProductionUnit groups tooth parts into production units and what a unit reports about
 * its blank, its blank support, its construction materials and whether a blank restriction
 * applies. The Part helper attaches one part to several teeth, which is how a merged part such as
 * a bridge spans teeth.
 */
using DentalData;

namespace DentalProcessorControls.Tests
{
    public class ProductionBlankProcessorControlTests
    {
        /// <summary>
        /// Adds the same part object to every given tooth, so a merged part is shared by all of its
        /// teeth.
        /// </summary>
        static ToothPart Part(ToothPartType type, params Tooth[] teeth)
        {
            var part = new ToothPart(type);
            foreach (var tooth in teeth)
                tooth.AddPart(part);
            return part;
        }

        [Fact]
        public void ProductionUnits_AMergedPartTakesItsSources_ALoneReconstructionStandsAlone_TheBlankSitsOnAnyTooth()
        {
            Tooth t11 = new Tooth(11), t12 = new Tooth(12), t13 = new Tooth(13);
            var waxup11 = Part(ToothPartType.Waxup, t11);
            var waxup12 = Part(ToothPartType.Waxup, t12);
            var waxup13 = Part(ToothPartType.Waxup, t13);
            var bridge = Part(ToothPartType.WaxupMerged, t11, t12);
            bridge.MergedPartSourceToothParts.Add(waxup11);
            bridge.MergedPartSourceToothParts.Add(waxup12);
            var blank = Part(ToothPartType.ProductionBlank, t12);
            var support = Part(ToothPartType.ProductionBlankSupport, t11);

            // The bridge lists waxup11 and waxup12 as its sources, so they form no unit of their
            // own. The bridge on teeth 11 and 12 becomes the first unit, and the lone waxup on 13
            // becomes the second. The blank on tooth 12 and the support on tooth 11 both land on
            // the bridge unit, because it covers those teeth.
            var units = ProductionUnit.CreateProductionUnits(new[] { t11, t12, t13 });

            Assert.Equal(2, units.Count);
            Assert.Equal(new[] { bridge }, units[0]);
            Assert.Equal(new[] { waxup13 }, units[1]);
            Assert.Same(blank, units[0].CurrentBlank);
            Assert.Same(support, units[0].CurrentBlankSupport);
            Assert.Null(units[1].CurrentBlank);
            // The combined list puts the blank before its support.
            Assert.Equal(new[] { blank, support }, units[0].CurrentBlankAndSupportsAndDecorationsEtc);
        }

        [Fact]
        public void BlankIsRequired_OnlyByARestrictionType_ConstructionMaterialsOncePerMaterial()
        {
            Tooth t36 = new Tooth(36), t37 = new Tooth(37);
            var crown36 = Part(ToothPartType.Waxup, t36);
            var crown37 = Part(ToothPartType.Waxup, t37);
            crown36.Material = crown37.Material = "Zr";
            crown36.MaterialName = "Zirconia";
            var unit = new ProductionUnit(new[] { crown36, crown37 });

            // With no restriction parameter, or a restriction value of 0, no blank is required. A
            // value of 2 on one tooth of the unit is enough to require one.
            Assert.False(unit.BlankIsRequiredByConstructionParam);
            t37.ConstructionParams[ConstructionParam.ProductionBlankRestrictionType] = 0;
            Assert.False(unit.BlankIsRequiredByConstructionParam);
            t37.ConstructionParams[ConstructionParam.ProductionBlankRestrictionType] = 2;
            Assert.True(unit.BlankIsRequiredByConstructionParam);

            // Both crowns use material "Zr", so the material is listed once. Its display name
            // comes from crown36, the only part with a MaterialName.
            var material = Assert.Single(unit.ConstructionMaterials);
            Assert.Equal("Zr", material.Name);
            Assert.Equal("Zirconia", material.MaterialDisplayName);
        }
    }
}
