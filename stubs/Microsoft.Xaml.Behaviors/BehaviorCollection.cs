// Stand-in for Microsoft.Xaml.Behaviors.BehaviorCollection: the behaviors of one element.
using System.Collections.ObjectModel;

namespace Microsoft.Xaml.Behaviors
{
    public class BehaviorCollection : Collection<object>
    {
    }
}
