// Stand-in for the Silverlight 5 runtime: the System.Windows core (application, dependency objects,
// framework elements with inherited DataContext and one-way bindings, message box).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility { Visible, Collapsed }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }

        public event EventHandler<StartupEventArgs> Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public FrameworkElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; private set; }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseUnhandledException()
        {
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs());
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public DependencyObject()
        {
            Dispatcher = Dispatcher.Current;
        }

        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Stores any value as given, with no check against the property's type; Silverlight's
        /// SetValue throws when the value does not fit the type the property was registered with.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            values[dp] = value;
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        internal object DefaultValue { get; private set; }
    }

    public class DependencyProperty
    {
        internal object DefaultValue { get; private set; }

        /// <summary>
        /// Keeps only the default value and ignores the name, property type and owner type, which
        /// Silverlight uses to register the attached property.
        /// </summary>
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty { DefaultValue = defaultMetadata.DefaultValue };
        }
    }

    public class FrameworkElement : DependencyObject
    {
        private object dataContext;
        private bool hasDataContext;

        internal FrameworkElement Parent;
        internal Dictionary<string, object> NameScope;
        internal readonly List<Binding> Bindings = new List<Binding>();

        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }

        public ResourceDictionary Resources { get; private set; }

        public Visibility Visibility { get; set; }

        public event MouseEventHandler MouseEnter;

        /// <summary>Inherited from the parent until set here; setting it re-reads the bindings below.</summary>
        public object DataContext
        {
            get { return hasDataContext || Parent == null ? dataContext : Parent.DataContext; }
            set
            {
                dataContext = value;
                hasDataContext = true;
                UpdateBindings();
            }
        }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null)
                {
                    object found;
                    element.NameScope.TryGetValue(name, out found);
                    return found;
                }
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal void Adopt(FrameworkElement child)
        {
            if (child != null)
            {
                child.Parent = this;
                child.UpdateBindings();
            }
        }

        internal void UpdateBindings()
        {
            foreach (Binding binding in Bindings)
            {
                binding.Update();
            }
            foreach (FrameworkElement child in LogicalChildren)
            {
                child.UpdateBindings();
            }
        }

        internal void RaiseMouseEnter()
        {
            MouseEnter?.Invoke(this, new MouseEventArgs());
        }
    }

    /// <summary>A one-way binding of a property path, on an explicit source or the inherited DataContext.</summary>
    internal class Binding
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string path;
        private readonly object source;
        private readonly bool hasSource;
        private INotifyPropertyChanged listened;

        internal Binding(FrameworkElement target, PropertyInfo property, string path, object source, bool hasSource)
        {
            this.target = target;
            this.property = property;
            this.path = path;
            this.source = source;
            this.hasSource = hasSource;
        }

        internal void Update()
        {
            object from = hasSource ? source : target.DataContext;
            if (!ReferenceEquals(from, listened))
            {
                if (listened != null)
                {
                    listened.PropertyChanged -= SourceChanged;
                }
                listened = from as INotifyPropertyChanged;
                if (listened != null)
                {
                    listened.PropertyChanged += SourceChanged;
                }
            }
            object value = from;
            foreach (string part in path.Split('.'))
            {
                // A path part that names no property throws here, unlike a Silverlight binding,
                // where a bad path fails quietly without an exception.
                value = value == null ? null : value.GetType().GetProperty(part).GetValue(value);
            }
            property.SetValue(target, XamlLoader.Convert(value, property.PropertyType));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Only records the text and returns nothing; Silverlight shows a modal dialog and returns
        /// a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Recorder.Add("message box: " + messageBoxText);
        }
    }

    /// <summary>What the page asked of the browser, the dialogs and the host, in order.</summary>
    internal static class Recorder
    {
        private static readonly List<string> calls = new List<string>();

        internal static void Add(string call)
        {
            lock (calls)
            {
                calls.Add(call);
            }
        }

        internal static string[] Calls
        {
            get { lock (calls) { return calls.ToArray(); } }
        }

        internal static void Clear()
        {
            lock (calls)
            {
                calls.Clear();
            }
        }
    }
}
