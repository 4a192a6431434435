// Stand-in for Xamarin.Forms' XAML loader: loads a page's embedded .xaml into the page at run time.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The options argument is ignored in this stub; in Xamarin.Forms the attribute keeps it in
        /// its XamlCompilationFlags property.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions options) { }
    }

    public static class Extensions
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) where TXaml : Element
        {
            using (var stream = callingType.Assembly.GetManifestResourceStream(callingType.Name + ".xaml"))
                Fill(view, XDocument.Load(stream).Root, view, null);
            return view;
        }

        internal static Element Create(XElement xaml, Element root, object item)
        {
            var type = typeof(Element).Assembly.GetType("Xamarin.Forms." + xaml.Name.LocalName);
            if (type == null)
                return null;
            var element = (Element)Activator.CreateInstance(type);
            Fill(element, xaml, root, item);
            return element;
        }

        // Sets the attributes it can convert, hooks events to the root's methods by name, names the
        // elements, keeps children in order and skips what it does not know.
        static void Fill(Element element, XElement xaml, Element root, object item)
        {
            foreach (var attribute in xaml.Attributes())
                Apply(element, attribute, root, item);
            foreach (var child in xaml.Elements())
            {
                var name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    var property = element.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    var template = child.Elements().FirstOrDefault();
                    if (property?.PropertyType == typeof(DataTemplate) && template?.Name.LocalName == "DataTemplate")
                        property.SetValue(element, new DataTemplate(template.Elements().First(), root));
                    continue;
                }
                var created = Create(child, root, item);
                if (created == null)
                    continue;
                created.Parent = element;
                element.LogicalChildren.Add(created);
            }
        }

        static void Apply(Element element, XAttribute attribute, Element root, object item)
        {
            var name = attribute.Name.LocalName;
            var value = attribute.Value;
            if (attribute.Name.NamespaceName == XamlNamespace)
            {
                if (name == "Name")
                    root.names[element.StyleId = value] = element;
                return;
            }
            var handler = element.GetType().GetEvent(name);
            if (handler != null)
            {
                var method = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(element, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                return;
            }
            var property = element.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
                return;
            // A {Binding path} is read once from item and stored as a fixed value in this stub,
            // unlike Xamarin.Forms, which sets up a binding that follows later changes.
            if (value.StartsWith("{Binding "))
            {
                if (item == null)
                    return;
                value = item.GetType().GetProperty(value.Substring(9).TrimEnd('}').Trim())?.GetValue(item)?.ToString();
            }
            // A value that fails to convert is silently dropped here, whereas the Xamarin.Forms
            // loader throws.
            try
            {
                property.SetValue(element, Convert(value, property.PropertyType));
            }
            catch (Exception) { }
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(bool))
                return bool.Parse(value);
            if (type == typeof(double))
                return double.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(Color))
                return Color.Parse(value);
            if (type == typeof(ImageSource))
                return (ImageSource)value;
            if (type == typeof(string) || type == typeof(object))
                return value;
            throw new FormatException(value);
        }
    }
}
