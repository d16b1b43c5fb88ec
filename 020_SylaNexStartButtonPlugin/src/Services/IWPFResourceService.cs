/*
 * Checks for and adds keyed WPF resources without exposing the dictionary behind them.
 */
namespace SylaNex.StartButtonPlugin.Services
{
    public interface IWPFResourceService
    {
        bool Contains(object key);

        void Add(object key, object value);
    }
}
