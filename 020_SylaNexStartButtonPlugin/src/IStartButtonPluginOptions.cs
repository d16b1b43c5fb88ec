/*
 * Reads a named plugin option and returns it as the caller's type T.
 */
namespace SylaNex.StartButtonPlugin
{
    public interface IStartButtonPluginOptions
    {
       T GetOption<T>(string name);
    }
}
