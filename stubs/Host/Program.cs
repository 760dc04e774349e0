// Stand-in for the plug-in host that loads the page: the start. The argument is the page's query
// string. It loads App on this UI thread, raises Startup, pumps the dispatcher, prints the page and
// takes typed commands; what the page tells the host, the browser and the message box prints as it
// happens.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using NationalInstruments.Config.FirmwareUpdater;
using NationalInstruments.Config.MAX;

namespace Host
{
    public static class Program
    {
        private const string Usage = "commands: show | click NAME | click link | hover NAME | file [PATH] | refresh | revert | grant [PERMISSION...] | quit";

        private static int printedCalls;

        public static void Main(string[] args)
        {
            HtmlPage.Document.SetQueryString(args.Length > 0 ? args[0] : "");
            Dispatcher dispatcher = Dispatcher.Current;
            var app = new App();
            app.RaiseStartup();
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            dispatcher.RunUntil(() => false, TimeSpan.FromSeconds(1));
            PrintCalls();
            PrintPage(app.RootVisual);
            Console.WriteLine(Usage);
            string command;
            while (!lines.IsCompleted)
            {
                dispatcher.RunUntil(() => lines.Count > 0 || lines.IsCompleted, TimeSpan.FromMilliseconds(200));
                PrintCalls();
                if (!lines.TryTake(out command))
                {
                    continue;
                }
                if (!Execute(app.RootVisual, command.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    break;
                }
                dispatcher.RunUntil(() => false, TimeSpan.FromSeconds(1));
                PrintCalls();
                PrintPage(app.RootVisual);
            }
            app.RaiseExit();
        }

        private static bool Execute(FrameworkElement page, string[] words)
        {
            string argument = words.Length > 1 ? words[1] : null;
            switch (words.FirstOrDefault())
            {
                case "show":
                    break;
                case "click" when argument == "link":
                    Hyperlink link = ((RichTextBox)page.FindName("downloadText")).Blocks.OfType<Paragraph>()
                        .SelectMany(p => p.Inlines).OfType<Hyperlink>().FirstOrDefault();
                    link?.Command.Execute(null);
                    break;
                case "click" when Find(page, argument) is Button button:
                    button.RaiseClick();
                    break;
                case "hover" when Find(page, argument) is FrameworkElement element:
                    element.RaiseMouseEnter();
                    break;
                case "file":
                    OpenFileDialog.Answer = argument == null ? null : string.Join(" ", words.Skip(1));
                    break;
                case "refresh":
                    ExternalHostApp.Current.RequestRefresh();
                    break;
                case "revert":
                    ExternalHostApp.Current.RequestRevert();
                    break;
                case "grant":
                    ExternalHostApp.Current.Authenticator.Grant(words.Skip(1).ToArray());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return true;
        }

        /// <summary>A named element of the newest open dialog, else of the page.</summary>
        private static FrameworkElement Find(FrameworkElement page, string name)
        {
            foreach (ChildWindow window in Enumerable.Reverse(ChildWindow.OpenWindows))
            {
                if (window.FindName(name) is FrameworkElement element)
                {
                    return element;
                }
            }
            return page.FindName(name) as FrameworkElement;
        }

        private static void PrintCalls()
        {
            string[] calls = Recorder.Calls;
            for (; printedCalls < calls.Length; printedCalls++)
            {
                Console.WriteLine("> " + calls[printedCalls]);
            }
        }

        private static void PrintPage(FrameworkElement page)
        {
            Console.WriteLine("==== page ====");
            Print(page);
            foreach (ChildWindow window in ChildWindow.OpenWindows)
            {
                Console.WriteLine("==== dialog: " + window.Title + " ====");
                Print(window);
            }
            Console.WriteLine("==============");
        }

        private static void Print(FrameworkElement element)
        {
            if (element.Visibility != Visibility.Visible)
            {
                return;
            }
            string name = element.Name == null ? "" : "   (" + element.Name + ")";
            switch (element)
            {
                case TextBlock text when !string.IsNullOrEmpty(text.Text):
                    Console.WriteLine("  " + text.Text + name);
                    break;
                case TextBox box:
                    Console.WriteLine("  [" + box.Text + "]" + name);
                    break;
                case Button button:
                    Console.WriteLine("  <" + button.Content + ">" + name + (button.IsEnabled ? "" : " disabled"));
                    break;
                case ProgressBar bar:
                    Console.WriteLine(bar.IsIndeterminate ? "  [working...]" : "  [" + bar.Value + " of " + bar.Maximum + "]");
                    break;
                case RichTextBox rich:
                    Console.WriteLine("  " + string.Concat(rich.Blocks.OfType<Paragraph>().SelectMany(p => p.Inlines).Select(Text)));
                    break;
            }
            foreach (FrameworkElement child in element.LogicalChildren)
            {
                Print(child);
            }
        }

        private static string Text(Inline inline)
        {
            if (inline is Hyperlink link)
            {
                return "[link: " + string.Concat(link.Inlines.Select(Text)) + "]";
            }
            return ((Run)inline).Text;
        }
    }
}
