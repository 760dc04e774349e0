// Stand-in for the Silverlight 5 runtime: the controls, text elements and input events that the
// project's code and views use. The file dialog answers with the file the user named, or cancels.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Documents;

namespace System.Windows.Controls
{
    /// <summary>
    /// Controls keep plain properties and a logical tree. Content set on a ContentControl, or items
    /// inserted into a panel's Children, are adopted, and LogicalChildren walks them.
    /// </summary>
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
            FontSize = 11;
        }

        public bool IsEnabled { get; set; }

        public double FontSize { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                Adopt(value as FrameworkElement);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                if (content is FrameworkElement element)
                {
                    yield return element;
                }
            }
        }
    }

    public class UserControl : ContentControl { }

    public class ScrollViewer : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A user's click: a disabled or hidden button does not answer.</summary>
        internal void RaiseClick()
        {
            if (IsEnabled && Visibility == Visibility.Visible)
            {
                Click?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class ChildWindow : ContentControl
    {
        [ThreadStatic]
        private static List<ChildWindow> openWindows;

        private bool? dialogResult;

        public ChildWindow()
        {
            HasCloseButton = true;
        }

        /// <summary>The windows open on this UI thread, the newest last.</summary>
        internal static List<ChildWindow> OpenWindows
        {
            get { return openWindows ?? (openWindows = new List<ChildWindow>()); }
        }

        public object Title { get; set; }

        public bool HasCloseButton { get; set; }

        /// <summary>Setting it closes the window.</summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public event EventHandler Closed;

        /// <summary>
        /// Only adds the window to this thread's OpenWindows list; unlike Silverlight, which
        /// overlays a modal window, nothing is shown.
        /// </summary>
        public void Show()
        {
            if (!OpenWindows.Contains(this))
            {
                OpenWindows.Add(this);
            }
        }

        /// <summary>
        /// Raises Closed only when the window was open; Silverlight also raises a cancellable
        /// Closing first, which this stub lacks.
        /// </summary>
        public void Close()
        {
            if (OpenWindows.Remove(this))
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }

        public bool IsReadOnly { get; set; }
    }

    public class ProgressBar : Control
    {
        public ProgressBar()
        {
            Maximum = 100;
        }

        public double Value { get; set; }

        public double Maximum { get; set; }

        public bool IsIndeterminate { get; set; }
    }

    public class UIElementCollection : Collection<FrameworkElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, FrameworkElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel { }

    public class Grid : Panel { }

    public class RichTextBox : Control
    {
        public RichTextBox()
        {
            Blocks = new List<Block>();
        }

        public List<Block> Blocks { get; private set; }

        public bool IsReadOnly { get; set; }
    }

    public class OpenFileDialog
    {
        /// <summary>The file the user names for the next dialog; null cancels it.</summary>
        internal static string Answer;

        public bool Multiselect { get; set; }

        public string Filter { get; set; }

        public FileInfo File { get; private set; }

        /// <summary>
        /// Shows nothing, unlike Silverlight's browse dialog: it records the filter, takes the
        /// one-shot Answer and ignores Multiselect.
        /// </summary>
        public bool? ShowDialog()
        {
            Recorder.Add("file dialog: " + Filter);
            string answer = Answer;
            Answer = null;
            if (answer == null)
            {
                return false;
            }
            File = new FileInfo(answer);
            return true;
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class Block : DependencyObject { }

    public abstract class Inline : DependencyObject { }

    public class InlineCollection : List<Inline>
    {
        public void Add(string text)
        {
            Add(new Run { Text = text });
        }
    }

    public class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new InlineCollection();
        }

        public InlineCollection Inlines { get; private set; }
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }

    public class Hyperlink : Inline
    {
        public Hyperlink()
        {
            Inlines = new InlineCollection();
        }

        public InlineCollection Inlines { get; private set; }

        public System.Windows.Input.ICommand Command { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs { }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}
