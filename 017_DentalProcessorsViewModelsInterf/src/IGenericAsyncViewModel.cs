/*
 * Loads a model of type T asynchronously and returns a success flag, paired with a synchronous
 * Unload.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace DentalProcessors.ViewModels.Interface;

public interface IGenericAsyncViewModel<T> : INotifyPropertyChanged
{
    Task<bool> LoadAsync(T model);
    void Unload();
}
