// Stand-in for the CAD host's typed weak reference (DentalBaseDotNet.WeakReferenceT): the target while it lives, else null.
namespace DentalBaseDotNet
{
    public class WeakReferenceT<T> where T : class
    {
        private readonly WeakReference<T> _reference;

        public WeakReferenceT(T target) => _reference = new WeakReference<T>(target);

        public T Target => _reference.TryGetTarget(out var target) ? target : null;
    }
}
