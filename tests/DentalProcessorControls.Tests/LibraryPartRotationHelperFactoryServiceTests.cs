/*
 * Bootstraps the controls module into a service collection and checks that the registered
 * ILibraryPartRotationHelperFactoryService creates LibraryPartRotationHelper objects, with a new
 * instance on every Create call even for the same viewer.
 */
using DentalBaseDotNet;
using DentalProcessorControls.Utility;
using DentalProcessors.Models.Interface.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessorControls.Tests
{
    public class LibraryPartRotationHelperFactoryServiceTests
    {
        [Fact]
        public void TheHostContainerGivesTheMarkerMatchingANewRotationHelperOnEveryCall()
        {
            var services = new ServiceCollection();
            new DentalProcessorControls.Bootstrap.BootstrapModule().Bootstrap(services);
            var factory = services.BuildServiceProvider().GetRequiredService<ILibraryPartRotationHelperFactoryService>();
            var viewer = new Viewer();

            var first = factory.Create(viewer);
            var second = factory.Create(viewer);

            Assert.IsType<LibraryPartRotationHelper>(first);
            Assert.NotSame(first, second);
        }
    }
}
