// Stand-in for the CAD host's DentalConfig.ComponentModel.NotifyPropertyChangedExtensions.
using System.Linq.Expressions;
using System.Reflection;

namespace DentalConfig.ComponentModel;

public static class NotifyPropertyChangedExtensions
{
    /// <summary>Sets the property the expression names and raises PropertyChanged for it.</summary>
    public static void Set<TModel, TValue>(this TModel model, Expression<Func<TModel, TValue>> property, TValue value)
        where TModel : System.ComponentModel.INotifyPropertyChanged
    {
        var info = (PropertyInfo)((MemberExpression)property.Body).Member;
        info.SetValue(model, value);
        (model as NotifyPropertyChangedBase)?.OnPropertyChanged(info.Name);
    }
}
