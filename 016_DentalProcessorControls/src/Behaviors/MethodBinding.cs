using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace DentalProcessorControls.Behaviors
{
    /// <summary>
    /// Binds an event in XAML to a method of the element's DataContext, e.g.
    /// SelectionChanged="{Behaviors:MethodBinding SetSelectedToVisible, SelectionChangedEventHandler}".
    /// The method is looked up by name when the event fires; a DataContext without it is left alone.
    /// </summary>
    public class MethodBinding : MarkupExtension
    {
        private readonly string _methodName;
        private FrameworkElement _element;

        public MethodBinding(string methodName, string handlerTypeName)
        {
            _methodName = methodName;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            _element = target?.TargetObject as FrameworkElement;
            Type handlerType = target?.TargetProperty switch
            {
                EventInfo eventInfo => eventInfo.EventHandlerType,
                MethodInfo addHandler => addHandler.GetParameters()[1].ParameterType,
                _ => typeof(EventHandler)
            };
            return Delegate.CreateDelegate(handlerType, this, typeof(MethodBinding).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            object dataContext = _element?.DataContext;
            MethodInfo method = dataContext?.GetType().GetMethod(_methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (method == null)
            {
                return;
            }
            method.Invoke(dataContext, method.GetParameters().Length == 2 ? new[] { sender, e } : Array.Empty<object>());
        }
    }
}
