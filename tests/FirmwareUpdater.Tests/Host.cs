/*
 * Every test body runs on a new thread, so thread-static state such as the dispatcher, its
 * synchronization context and the open child windows begins empty, and a failure there is rethrown
 * on xUnit's thread. TestDevice serves a DeviceServer on a loopback port. Tests drive the page by
 * pumping that thread's dispatcher until a condition holds, finding named elements and raising
 * clicks. Parallel test runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using Device;
using NationalInstruments.Config.FirmwareUpdater;
using NationalInstruments.Config.MAX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Does the plug-in host's part for a test: its own UI thread and dispatcher, the page's query
    /// string, a fresh host, and reading and using the page.
    /// </summary>
    internal static class Host
    {
        internal static void Run(string query, Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // The document is process-wide, not per thread, so each run replaces the query
                    // before the host is reset and the test starts.
                    HtmlPage.Document.SetQueryString(query);
                    ExternalHostApp.Reset();
                    test();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Rethrows on the calling thread keeping the original stack trace, so xUnit
                // reports the test's own exception.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>Runs a test on the page started against a fresh device, whose address is the target.</summary>
        internal static void RunOnDevice(string query, Action<TestDevice, PageContent> test, int status = 0)
        {
            using (var device = new TestDevice(status))
            {
                Run(query + "&target=" + device.Url, () => test(device, Start()));
            }
        }

        internal static PageContent Start()
        {
            var app = new App();
            app.RaiseStartup();
            return (PageContent)app.RootVisual;
        }

        internal static bool Pump(Func<bool> done, int seconds = 15)
        {
            // Serves the calling thread's dispatcher, so it drives the page only inside Run;
            // returns false once the timeout, 15 seconds by default, passes.
            return Dispatcher.Current.RunUntil(done, TimeSpan.FromSeconds(seconds));
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released at once
            // for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static string Version(FrameworkElement page)
        {
            return ((TextBlock)page.FindName("VersionText")).Text;
        }

        internal static T Named<T>(FrameworkElement scope, string name)
        {
            return (T)scope.FindName(name);
        }

        internal static void Click(FrameworkElement scope, string name)
        {
            Named<Button>(scope, name).RaiseClick();
        }

        internal static T Dialog<T>()
        {
            // Null when no window of that type is open; throws if there are two.
            return ChildWindow.OpenWindows.OfType<T>().SingleOrDefault();
        }

        /// <summary>The texts a user sees under an element.</summary>
        internal static List<string> Texts(FrameworkElement element)
        {
            var texts = new List<string>();
            // A collapsed element hides everything beneath it; only TextBlock texts count, so
            // TextBox text and button content are left out.
            if (element.Visibility == Visibility.Visible)
            {
                if (element is TextBlock text)
                {
                    texts.Add(text.Text);
                }
                foreach (FrameworkElement child in element.LogicalChildren)
                {
                    texts.AddRange(Texts(child));
                }
            }
            return texts;
        }

        internal static bool Told(string call)
        {
            return Recorder.Calls.Contains(call);
        }

        /// <summary>Once the version has loaded, chooses a firmware file and clicks Update.</summary>
        internal static void AskToUpdate(FrameworkElement page, string content)
        {
            Pump(() => Version(page) == "1.12.0d5");
            ChooseFile(page, content);
            Click(page, "UpdateButton");
        }

        /// <summary>Chooses a firmware file through Browse, as a user would.</summary>
        internal static void ChooseFile(FrameworkElement page, string content)
        {
            string path = Path.Combine(Path.GetTempPath(), "firmware-" + Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(path, content);
            // The stub dialog takes this path once and clears it, so the Browse click below
            // receives it.
            OpenFileDialog.Answer = path;
            Click(page, "BrowseButton");
        }
    }

    /// <summary>The device stand-in, on a free port of 127.0.0.1.</summary>
    internal sealed class TestDevice : IDisposable
    {
        internal TestDevice(int status = 0)
        {
            int port = Host.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            Server = new DeviceServer(port) { Status = status };
            Server.Start();
        }

        internal DeviceServer Server { get; private set; }

        internal string Url { get; private set; }

        internal int Count(string request)
        {
            // Counts log entries equal to the request line, such as 'GET /firmware', reading the
            // log under its lock.
            lock (Server.Log)
            {
                return Server.Log.Count(entry => entry == request);
            }
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
