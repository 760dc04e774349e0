// Stand-in for the Silverlight 5 runtime: the XAML loader behind Application.LoadComponent. It builds
// the element tree from a view's embedded XAML onto the component; an attribute it cannot set is an
// error.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Load names the manifest resource by the text after ';component/' and fills the component
    /// from it. Fill then turns each attribute into a name, attached property, root event handler,
    /// binding or converted value. It creates each child element and adds it to its parent, and
    /// static resources are searched from the innermost object being built outward.
    /// </summary>
    internal class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Documents", "System.Windows.Media.Animation" };

        private readonly object root;
        private readonly Dictionary<string, object> nameScope = new Dictionary<string, object>();
        /// <summary>The objects being built, outermost first, for resource look-ups.</summary>
        private readonly List<object> building = new List<object>();

        private XamlLoader(object root)
        {
            this.root = root;
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            string location = resourceLocator.OriginalString;
            // Example: '/App;component/Page.xaml' gives the resource name 'Page.xaml'; Silverlight
            // instead resolves the whole URI against the assembly's packaged resources.
            string name = location.Substring(location.IndexOf(";component/", StringComparison.Ordinal) + ";component/".Length);
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML resource " + name);
                }
                var loader = new XamlLoader(component);
                if (component is FrameworkElement element)
                {
                    element.NameScope = loader.nameScope;
                }
                loader.Fill(component, XDocument.Load(stream).Root);
            }
        }

        /// <summary>Converts a XAML string or a bound value to a property's type.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private object Create(XElement element)
        {
            object created = Activator.CreateInstance(ResolveType(element.Name.NamespaceName, element.Name.LocalName));
            if (created is Storyboard storyboard)
            {
                storyboard.NameScope = nameScope;
            }
            Fill(created, element);
            return created;
        }

        private void Fill(object target, XElement element)
        {
            building.Add(target);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                SetAttribute(target, element, attribute);
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    // A property element holds items of a collection, such as Resources.
                    object collection = Property(target, local.Substring(local.IndexOf('.') + 1)).GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        AddChild(collection, item);
                    }
                }
                else
                {
                    AddChild(target, child);
                }
            }
            building.RemoveAt(building.Count - 1);
        }

        /// <summary>Adds to a resource dictionary by key, to Children/Blocks/KeyFrames, or sets Content.</summary>
        private void AddChild(object parent, XElement element)
        {
            object child = Create(element);
            if (parent is IDictionary resources)
            {
                resources.Add((string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name"), child);
                return;
            }
            // Where a child goes is chosen by property name (Children, Blocks, KeyFrames, then
            // Content), rather than by the ContentProperty attribute Silverlight reads.
            foreach (string name in new[] { "Children", "Blocks", "KeyFrames" })
            {
                PropertyInfo items = parent.GetType().GetProperty(name);
                if (items != null)
                {
                    ((IList)items.GetValue(parent)).Add(child);
                    return;
                }
            }
            Property(parent, "Content").SetValue(parent, child);
        }

        private void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            string name = attribute.Name.LocalName;
            string value = attribute.Value;
            if (attribute.Name.Namespace == X)
            {
                if (name == "Name")
                {
                    nameScope[value] = target;
                    if (target is FrameworkElement named)
                    {
                        named.Name = value;
                    }
                }
                else if (name != "Class" && name != "Key")
                {
                    throw new InvalidOperationException("Unknown XAML attribute x:" + name);
                }
                return;
            }
            if (name.Contains('.'))
            {
                // An attached property, set through its owner's static SetX.
                string ns = attribute.Name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName;
                Type owner = ResolveType(ns, name.Substring(0, name.IndexOf('.')));
                MethodInfo setter = owner.GetMethod("Set" + name.Substring(name.IndexOf('.') + 1), BindingFlags.Public | BindingFlags.Static)
                    ?? throw new InvalidOperationException("No attached property " + name);
                setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType) });
                return;
            }
            EventInfo handlerEvent = target.GetType().GetEvent(name);
            if (handlerEvent != null)
            {
                MethodInfo handler = root.GetType().GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new InvalidOperationException("No handler " + value + " on " + root.GetType());
                handlerEvent.AddEventHandler(target, Delegate.CreateDelegate(handlerEvent.EventHandlerType, root, handler));
                return;
            }
            PropertyInfo property = Property(target, name);
            if (value.StartsWith("{Binding", StringComparison.Ordinal))
            {
                SetBinding(target as FrameworkElement ?? throw new InvalidOperationException("Binding on " + target), property, value);
            }
            else
            {
                property.SetValue(target, value.StartsWith("{", StringComparison.Ordinal) ? Extension(value) : Convert(value, property.PropertyType));
            }
        }

        /// <summary>{Binding Path} or {Binding Path, Source={StaticResource key}}.</summary>
        private void SetBinding(FrameworkElement target, PropertyInfo property, string text)
        {
            // Only Source and a path are read, and any other part counts as the path;
            // Silverlight's Binding also understands Mode, Converter and the like.
            string path = null;
            object source = null;
            bool hasSource = false;
            foreach (string part in Arguments(text))
            {
                if (part.StartsWith("Source=", StringComparison.Ordinal))
                {
                    source = Extension(part.Substring("Source=".Length));
                    hasSource = true;
                }
                else
                {
                    path = part.StartsWith("Path=", StringComparison.Ordinal) ? part.Substring("Path=".Length) : part;
                }
            }
            var binding = new Binding(target, property, path, source, hasSource);
            target.Bindings.Add(binding);
            binding.Update();
        }

        /// <summary>{StaticResource key}: the nearest enclosing resources, then the application's.</summary>
        private object Extension(string text)
        {
            string[] words = text.Trim('{', '}').Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Only StaticResource is known; other extensions Silverlight accepts, such as {x:Null}
            // or {TemplateBinding}, throw here.
            if (words[0] != "StaticResource")
            {
                throw new InvalidOperationException("Unknown markup extension " + text);
            }
            object found;
            foreach (object scope in Enumerable.Reverse(building))
            {
                if (scope is FrameworkElement element && element.Resources.TryGetValue(words[1], out found))
                {
                    return found;
                }
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(words[1], out found))
            {
                return found;
            }
            throw new InvalidOperationException("No resource " + words[1]);
        }

        /// <summary>The comma-separated arguments of a markup extension, nested braces kept whole.</summary>
        private static IEnumerable<string> Arguments(string text)
        {
            string inner = text.Substring(1, text.Length - 2);
            int start = inner.IndexOf(' ') + 1;
            if (start == 0)
            {
                yield break;
            }
            int depth = 0;
            for (int i = start; i <= inner.Length; i++)
            {
                if (i == inner.Length || (inner[i] == ',' && depth == 0))
                {
                    yield return inner.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else if (inner[i] == '{')
                {
                    depth++;
                }
                else if (inner[i] == '}')
                {
                    depth--;
                }
            }
        }

        private static PropertyInfo Property(object target, string name)
        {
            return target.GetType().GetProperty(name)
                ?? throw new InvalidOperationException("No property " + name + " on " + target.GetType());
        }

        /// <summary>The default namespace's types are this runtime's; clr-namespace: is resolved by namespace.</summary>
        private Type ResolveType(string xmlNamespace, string name)
        {
            IEnumerable<string> fullNames;
            IEnumerable<Assembly> assemblies;
            if (xmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                fullNames = new[] { xmlNamespace.Substring("clr-namespace:".Length).Split(';')[0] + "." + name };
                Assembly own = root.GetType().Assembly;
                assemblies = new[] { own }.Concat(own.GetReferencedAssemblies().Select(Assembly.Load));
            }
            else
            {
                fullNames = DefaultNamespaces.Select(ns => ns + "." + name);
                assemblies = new[] { typeof(XamlLoader).Assembly };
            }
            return assemblies.SelectMany(a => fullNames.Select(a.GetType)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown XAML element " + name);
        }
    }
}
