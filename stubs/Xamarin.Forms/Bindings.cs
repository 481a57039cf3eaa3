// Stand-in for Xamarin.Forms (not served here): bindings, data templates, data triggers and setters,
// resources and converters, the messaging center, the main loop's timers and colours.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    // One-way: follows PropertyChanged along the path and pushes each new value to the target.
    internal sealed class BindingExpression
    {
        readonly Binding binding;
        readonly Type targetType;
        readonly Action<object> push;
        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> sources = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object context;

        public BindingExpression(Binding binding, Type targetType, Action<object> push)
        {
            this.binding = binding;
            this.targetType = targetType;
            this.push = push;
        }

        public void Apply(object bindingContext)
        {
            context = bindingContext;
            Evaluate();
        }

        public void Detach()
        {
            foreach (var (source, handler) in sources)
            {
                source.PropertyChanged -= handler;
            }
            sources.Clear();
        }

        void Evaluate()
        {
            Detach();
            object value = context;
            // A path part naming no property makes GetProperty return null, so GetValue throws,
            // whereas Xamarin.Forms logs a binding error and carries on.
            foreach (var part in (binding.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                {
                    // A null along the path leaves the target unchanged here. Xamarin.Forms
                    // instead applies the binding's fallback or the property's default value.
                    return;
                }
                if (value is INotifyPropertyChanged source)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part)
                        {
                            Evaluate();
                        }
                    };
                    source.PropertyChanged += handler;
                    sources.Add((source, handler));
                }
                value = value.GetType().GetProperty(part).GetValue(value);
            }
            if (context == null)
            {
                return;
            }
            if (binding.Converter != null)
            {
                value = binding.Converter.Convert(value, targetType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (binding.StringFormat != null)
            {
                value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
            }
            push(value);
        }
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public object CreateContent()
        {
            return loadTemplate();
        }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public abstract class TriggerBase
    {
        internal abstract void Attach(VisualElement element);
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        public BindingBase Binding { get; set; }

        public object Value { get; set; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        internal override void Attach(VisualElement element)
        {
            bool active = false;
            element.AddExpression(new BindingExpression((Binding)Binding, typeof(object), value =>
            {
                bool matches = value != null && Equals(value, XamlLoader.ConvertTo(Value, value.GetType()));
                if (matches != active)
                {
                    active = matches;
                    foreach (var setter in Setters)
                    {
                        if (matches)
                        {
                            setter.Apply(element);
                        }
                        else
                        {
                            setter.Unapply(element);
                        }
                    }
                }
            }));
        }
    }

    // Sets its property while its trigger holds; on leaving, puts back the value it found unless something
    // else has changed the property since.
    public sealed class Setter
    {
        object original;
        object applied;
        BindingExpression expression;

        public string Property { get; set; }

        public object Value { get; set; }

        internal void Apply(VisualElement element)
        {
            var property = element.GetType().GetProperty(Property);
            if (property == null)
            {
                return;
            }
            original = property.GetValue(element);
            Action<object> set = value => property.SetValue(element, applied = XamlLoader.ConvertTo(value, property.PropertyType));
            if (Value is Binding binding)
            {
                element.AddExpression(expression = new BindingExpression(binding, property.PropertyType, set));
            }
            else
            {
                set(Value);
            }
        }

        internal void Unapply(VisualElement element)
        {
            var property = element.GetType().GetProperty(Property);
            if (property == null)
            {
                return;
            }
            if (expression != null)
            {
                element.RemoveExpression(expression);
                expression = null;
            }
            if (Equals(property.GetValue(element), applied))
            {
                property.SetValue(element, original);
            }
        }
    }

    public static class MessagingCenter
    {
        static readonly List<(object subscriber, string message, Type senderType, Action<object> callback)> subscriptions = new List<(object, string, Type, Action<object>)>();

        /// <summary>
        /// Subscribers are held by strong references and there is no Unsubscribe. Xamarin.Forms
        /// keeps weak references and lets subscriptions be removed.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            subscriptions.Add((subscriber, message, typeof(TSender), sender => callback((TSender)sender)));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            foreach (var subscription in subscriptions.Where(s => s.message == message && s.senderType == typeof(TSender)).ToList())
            {
                subscription.callback(sender);
            }
        }
    }

    public static class Device
    {
        sealed class Timer
        {
            public TimeSpan Interval;
            public TimeSpan Left;
            public Func<bool> Callback;
        }

        static readonly List<Timer> timers = new List<Timer>();

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            timers.Add(new Timer { Interval = interval, Left = interval, Callback = callback });
        }

        // The platform's main loop: lets the given time pass, running on this thread each timer that falls due;
        // a timer whose callback returns false stops.
        public static void RunTimers(TimeSpan elapsed)
        {
            foreach (var timer in timers.ToList())
            {
                for (timer.Left -= elapsed; timer.Left <= TimeSpan.Zero; timer.Left += timer.Interval)
                {
                    if (!timer.Callback())
                    {
                        timers.Remove(timer);
                        break;
                    }
                }
            }
        }
    }

    public struct Color
    {
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color WhiteSmoke = FromHex("#F5F5F5");

        Color(int argb)
        {
            Argb = argb;
        }

        public int Argb { get; }

        public static Color FromHex(string hex)
        {
            // Only a seven-character "#RRGGBB" string gets an opaque alpha. Xamarin.Forms also
            // expands "#RGB" and "#ARGB" forms, which this stub parses as plain hex integers.
            var argb = Convert.ToInt32(hex.TrimStart('#'), 16);
            return new Color(hex.Length == 7 ? unchecked((int)0xff000000) | argb : argb);
        }

        /// <summary>
        /// The alpha is dropped and the result looks like "#D3D3D3", while the Xamarin.Forms Color
        /// prints its R, G, B, A and hue components in brackets.
        /// </summary>
        public override string ToString()
        {
            return "#" + (Argb & 0xffffff).ToString("X6");
        }
    }
}
