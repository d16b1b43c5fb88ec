// Stand-in for the CAD host's DentalConfig.ComponentModel.NotifyPropertyChangedExtensions.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DentalConfig.ComponentModel;

public static class NotifyPropertyChangedExtensions
{
    // Per model: the subscriber of each registration and how to undo it.
    private static readonly ConditionalWeakTable<object, List<(object Subscriber, Action Unregister)>> Registrations = new();

    /// <summary>Sets the property the expression names, raises PropertyChanged for it and returns the model.</summary>
    public static TModel Set<TModel, TValue>(this TModel model, Expression<Func<TModel, TValue>> property, TValue value)
        where TModel : System.ComponentModel.INotifyPropertyChanged
    {
        var info = (PropertyInfo)((MemberExpression)StripConvert(property.Body)).Member;
        info.SetValue(model, value);
        (model as NotifyPropertyChangedBase)?.OnPropertyChanged(info.Name);
        return model;
    }

    /// <summary>Calls the handler when one of the named properties of the model changes (any property when none is
    /// named) and returns the model.</summary>
    public static TModel RegisterOnPropertyChanged<TModel>(this TModel model, object subscriber, PropertyChangedEventHandler handler, params string[] propertyNames)
    {
        if (model is not INotifyPropertyChanged notifying)
            return model;
        PropertyChangedEventHandler filtered = (sender, args) =>
        {
            if (propertyNames.Length == 0 || propertyNames.Contains(args.PropertyName))
                handler(sender, args);
        };
        notifying.PropertyChanged += filtered;
        Registrations.GetOrCreateValue(model).Add((subscriber, () => notifying.PropertyChanged -= filtered));
        return model;
    }

    /// <summary>Calls the handler, as a change of the collection property, when the collection the expression names
    /// changes.</summary>
    public static TModel RegisterCollectionChangedAsPropertyChanged<TModel, TCollection>(this TModel model, object subscriber, PropertyChangedEventHandler handler, Expression<Func<TModel, TCollection>> collection)
        where TCollection : INotifyCollectionChanged
    {
        var name = ((MemberExpression)StripConvert(collection.Body)).Member.Name;
        var observed = collection.Compile()(model);
        NotifyCollectionChangedEventHandler forward = (sender, args) => handler(model, new PropertyChangedEventArgs(name));
        observed.CollectionChanged += forward;
        Registrations.GetOrCreateValue(model).Add((subscriber, () => observed.CollectionChanged -= forward));
        return model;
    }

    /// <summary>Removes every handler the subscriber registered on the model.</summary>
    public static void UnRegisterPropertyChanged<TModel>(this TModel model, object subscriber)
    {
        if (model is null || !Registrations.TryGetValue(model, out var list))
            return;
        foreach (var registration in list.Where(r => ReferenceEquals(r.Subscriber, subscriber)).ToList())
        {
            registration.Unregister();
            list.Remove(registration);
        }
    }

    private static Expression StripConvert(Expression body) => body is UnaryExpression unary ? unary.Operand : body;
}
