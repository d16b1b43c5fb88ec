using System.Collections.Generic;
using System.IO;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.Tests
{
    public class Issue20StartSmileDesignTests
    {
        // The start step takes a drop only when a photo is among the files (as paths or as file infos, any case of extension).
        [Fact]
        public void ContainsDropableData_TakesOnlyPhotos()
        {
            Assert.True(SmileDesignUtils.ContainsDropableData<string>(new List<string> { "scan.stl", "smile.JPG" }));
            Assert.True(SmileDesignUtils.ContainsDropableData<FileInfo>(new List<FileInfo> { new FileInfo("retracted.png") }));
            Assert.False(SmileDesignUtils.ContainsDropableData<string>(new List<string> { "scan.stl", "case.xml" }));
        }
    }
}
