using DentalBaseDotNet;
using DentalProcessorControls.Services;
using DentalProcessorControls.Utility;

namespace DentalProcessorControls.Tests
{
    public class Issue25LibraryPartRotationHelperFactoryServiceTests
    {
        [Fact]
        public void CreateBuildsANewRotationHelperOnEveryCall()
        {
            var factory = new LibraryPartRotationHelperFactoryService();
            var viewer = new Viewer();

            var first = factory.Create(viewer);
            var second = factory.Create(viewer);

            Assert.IsType<LibraryPartRotationHelper>(first);
            Assert.NotSame(first, second);
        }
    }
}
