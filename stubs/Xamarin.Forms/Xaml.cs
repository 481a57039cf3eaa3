// Stand-in for Xamarin.Forms' XAML loader (not served here): builds a page's tree from its XAML file, which
// the build embeds (see Xamarin.Forms.targets). Purely visual attributes that no stand-in type has are skipped;
// an unknown element type is an error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    /// <summary>
    /// Allows only classes, unlike Xamarin.Forms, which also allows the attribute on assemblies and
    /// modules.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) where TXaml : Element
        {
            new XamlLoader(view).Apply(view, XamlLoader.Find(callingType));
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        const string XNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<Type, XElement> pages = new Dictionary<Type, XElement>();
        readonly Element root;
        readonly List<ResourceDictionary> resources = new List<ResourceDictionary>();

        public XamlLoader(Element root)
        {
            this.root = root;
        }

        // Each page's XAML, read once.
        public static XElement Find(Type type)
        {
            if (!pages.TryGetValue(type, out var page))
            {
                pages[type] = page = Read(type);
            }
            return page;
        }

        static XElement Read(Type type)
        {
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                using (var stream = type.Assembly.GetManifestResourceStream(name))
                {
                    var xaml = XDocument.Load(stream).Root;
                    if ((string)xaml.Attribute(XName.Get("Class", XNamespace)) == type.FullName)
                    {
                        return xaml;
                    }
                }
            }
            throw new XamlParseException("No XAML for " + type.FullName);
        }

        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(Color))
            {
                // A name must match a static field of Color exactly, case included. An unknown
                // name gives null from GetField and so a NullReferenceException. The converter in
                // Xamarin.Forms ignores case and also takes a "Color." prefix.
                return text.StartsWith("#") ? Color.FromHex(text) : typeof(Color).GetField(text).GetValue(null);
            }
            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static Type ResolveType(string xmlNamespace, string name)
        {
            var clrNamespace = xmlNamespace == FormsNamespace ? "Xamarin.Forms" : xmlNamespace.Replace("clr-namespace:", "").Split(';')[0];
            var fullName = clrNamespace + "." + name;
            if (!types.TryGetValue(fullName, out var type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
                types[fullName] = type ?? throw new XamlParseException("Unknown element type " + fullName);
            }
            return type;
        }

        object Create(XElement element)
        {
            if (element.Name == XName.Get("DataTemplate", FormsNamespace))
            {
                var content = element.Elements().Single();
                return new DataTemplate(() => Create(content));
            }
            var value = Activator.CreateInstance(ResolveType(element.Name.NamespaceName, element.Name.LocalName));
            Apply(value, element);
            return value;
        }

        public void Apply(object target, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                int dot = name.IndexOf('.');
                if (attribute.Name.Namespace == XNamespace)
                {
                    if (name == "Name")
                    {
                        root.NameScope[attribute.Value] = target;
                    }
                }
                else if (dot > 0)
                {
                    var xmlNamespace = attribute.Name.Namespace == System.Xml.Linq.XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                    // When the owner type has no static Set method for the attached property, the
                    // attribute is dropped without error. Xamarin.Forms reports a parse error
                    // instead.
                    var setter = ResolveType(xmlNamespace.NamespaceName, name.Substring(0, dot)).GetMethod("Set" + name.Substring(dot + 1));
                    setter?.Invoke(null, new[] { target, ConvertTo(attribute.Value, setter.GetParameters()[1].ParameterType) });
                }
                else
                {
                    SetMember(target, name, attribute.Value, element);
                }
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child), child);
                    continue;
                }
                var property = target.GetType().GetProperty(name.Substring(dot + 1));
                foreach (var item in property == null ? Enumerable.Empty<XElement>() : child.Elements())
                {
                    var value = Create(item);
                    if (value is ResourceDictionary dictionary)
                    {
                        resources.Add(dictionary);
                    }
                    Assign(target, property, value);
                }
            }
        }

        static void AddContent(object target, object value, XElement element)
        {
            if (target is IDictionary dictionary)
            {
                dictionary[(string)element.Attribute(XName.Get("Key", XNamespace))] = value;
                return;
            }
            Assign(target, target.GetType().GetProperty(target.GetType().GetCustomAttribute<ContentPropertyAttribute>().Name), value);
        }

        // A collection property (children, triggers, setters) takes the value as one more item; any other is set.
        static void Assign(object target, PropertyInfo property, object value)
        {
            if (property.GetValue(target) is IList list)
            {
                list.Add(value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        void SetMember(object target, string name, string text, XElement element)
        {
            var property = target.GetType().GetProperty(name);
            var @event = target.GetType().GetEvent(name);
            if (property != null)
            {
                var value = text.StartsWith("{") ? ProvideValue(text, element) : text;
                if (value is Binding binding && !property.PropertyType.IsAssignableFrom(typeof(Binding)))
                {
                    ((BindableObject)target).SetBinding(property, binding);
                }
                else
                {
                    property.SetValue(target, ConvertTo(value, property.PropertyType));
                }
            }
            else if (@event != null)
            {
                @event.AddEventHandler(target, Delegate.CreateDelegate(@event.EventHandlerType, root, text));
            }
        }

        object ProvideValue(string text, XElement element)
        {
            var inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            var arguments = Split(space < 0 ? "" : inner.Substring(space + 1));
            switch (space < 0 ? inner : inner.Substring(0, space))
            {
                case "Binding":
                    var binding = new Binding();
                    foreach (var (key, raw) in arguments)
                    {
                        var value = raw.StartsWith("'") ? raw.Trim('\'') : raw.StartsWith("{") ? ProvideValue(raw, element) : raw;
                        // Keys other than these four, such as Mode, Source or FallbackValue, are
                        // silently ignored. A binding therefore never gets the mode or source the
                        // XAML asks for.
                        switch (key ?? "Path")
                        {
                            case "Path":
                                binding.Path = (string)value;
                                break;
                            case "Converter":
                                binding.Converter = (IValueConverter)value;
                                break;
                            case "ConverterParameter":
                                binding.ConverterParameter = value;
                                break;
                            case "StringFormat":
                                binding.StringFormat = (string)value;
                                break;
                        }
                    }
                    return binding;
                case "StaticResource":
                    var resourceKey = arguments[0].Value;
                    // Searches only dictionaries this loader has already built from the same XAML
                    // file, the latest declared first, whether or not they belong to an ancestor.
                    // Unlike Xamarin.Forms, it never consults parents' resources or
                    // Application.Current.Resources.
                    return resources.LastOrDefault(r => r.ContainsKey(resourceKey))?[resourceKey]
                        ?? throw new XamlParseException("No resource " + resourceKey);
                case "x:Static":
                    var member = arguments[0].Value;
                    // The member must carry a namespace prefix such as local:Type.Member; without
                    // a colon, the Substring call throws. Xamarin.Forms falls back to the default
                    // namespace instead.
                    int colon = member.IndexOf(':'), dot = member.LastIndexOf('.');
                    var type = ResolveType(element.GetNamespaceOfPrefix(member.Substring(0, colon)).NamespaceName, member.Substring(colon + 1, dot - colon - 1));
                    var memberName = member.Substring(dot + 1);
                    return type.GetField(memberName)?.GetValue(null) ?? type.GetProperty(memberName).GetValue(null);
                default:
                    throw new XamlParseException("Unknown markup extension " + text);
            }
        }

        // The markup extension's arguments, split at top-level commas: (name or null, raw value).
        static List<KeyValuePair<string, string>> Split(string text)
        {
            var arguments = new List<KeyValuePair<string, string>>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0 && !quoted))
                {
                    var part = text.Substring(start, i - start).Trim();
                    start = i + 1;
                    int equals = part.IndexOf('='), opening = part.IndexOfAny(new[] { '{', '\'' });
                    if (equals > 0 && (opening < 0 || equals < opening))
                    {
                        arguments.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1).Trim()));
                    }
                    else if (part.Length > 0)
                    {
                        arguments.Add(new KeyValuePair<string, string>(null, part));
                    }
                }
                else if (text[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (text[i] == '{' || text[i] == '}'))
                {
                    depth += text[i] == '{' ? 1 : -1;
                }
            }
            return arguments;
        }
    }
}
