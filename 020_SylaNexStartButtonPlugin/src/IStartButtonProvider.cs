/*
 * Builds a start button factory from plugin options read through IStartButtonPluginOptions.
 */
namespace SylaNex.StartButtonPlugin
{
    public interface IStartButtonProvider
    {
        IStartButtonFactory CreateFactory(IStartButtonPluginOptions options);
    }
}
