// Stand-in for the Silverlight 5 runtime: the hosting browser page (its query string, the browser's
// name, and the window calls, which are recorded) and the navigation event arguments.
using System.Collections.Generic;

namespace System.Windows.Browser
{
    /// <summary>
    /// Shared by the whole process; tests set the query string and browser name through internal
    /// setters.
    /// </summary>
    public static class HtmlPage
    {
        private static readonly HtmlDocument document = new HtmlDocument();
        private static readonly BrowserInformation browserInformation = new BrowserInformation();
        private static readonly HtmlWindow window = new HtmlWindow();

        public static HtmlDocument Document
        {
            get { return document; }
        }

        public static BrowserInformation BrowserInformation
        {
            get { return browserInformation; }
        }

        public static HtmlWindow Window
        {
            get { return window; }
        }
    }

    public class HtmlDocument
    {
        public IDictionary<string, string> QueryString { get; private set; } = new Dictionary<string, string>();

        /// <summary>The page's address query, "key=value&amp;key=value".</summary>
        internal void SetQueryString(string query)
        {
            QueryString = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                QueryString[Uri.UnescapeDataString(key)] = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }
    }

    public class BrowserInformation
    {
        public string Name { get; internal set; } = "Netscape";
    }

    public class HtmlWindow
    {
        /// <summary>
        /// Only recorded here; Silverlight opens the address, and Eval runs the script rather than
        /// returning null.
        /// </summary>
        public void Navigate(Uri navigateToUri, string target)
        {
            Recorder.Add("browser: Navigate " + navigateToUri + " " + target);
        }

        public object Eval(string code)
        {
            Recorder.Add("browser: Eval " + code);
            return null;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
}
