// Stand-in for the configuration host's library NationalInstruments.Config.MAX: the host that loads the
// page. Its addresses and permissions come from the page's query string (target=, alternates=,
// permissions=); what the page tells it is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Browser;

namespace NationalInstruments.Config.MAX
{
    public delegate void MaxPermissionsChangedEventHandler(object sender, MaxPermissionsChangedEventArgs args);

    public class MaxPermissionsChangedEventArgs : EventArgs { }

    public class ExternalHostApp
    {
        private static ExternalHostApp current;

        private ExternalHostApp()
        {
            IDictionary<string, string> query = HtmlPage.Document.QueryString;
            string value;
            if (query.TryGetValue("target", out value))
            {
                TargetHostUri = new Uri(value);
            }
            AlternateTargetHostUris = query.TryGetValue("alternates", out value)
                ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(a => new Uri(a)).ToList()
                : new List<Uri>();
            Authenticator = new Authenticator(query.TryGetValue("permissions", out value) ? value.Split(',') : new string[0]);
            External = new HostScriptObject();
        }

        public static ExternalHostApp Current
        {
            get { return current ?? (current = new ExternalHostApp()); }
        }

        public Uri TargetHostUri { get; private set; }

        public List<Uri> AlternateTargetHostUris { get; private set; }

        public Uri LastWorkingTargetHostUri { get; set; }

        public Authenticator Authenticator { get; private set; }

        public bool IsHostedOutsideWIF
        {
            get { return true; }
        }

        public HostScriptObject External { get; private set; }

        public event EventHandler RefreshRequested;

        public event EventHandler RevertRequested;

        public void StartExternalCommunication()
        {
            Authenticator.IsReadyForUse = true;
        }

        public void NotifyRevertComplete()
        {
            Recorder.Add("host: NotifyRevertComplete");
        }

        public void NotifyHoverOverControl(string controlId)
        {
            Recorder.Add("host: NotifyHoverOverControl " + controlId);
        }

        /// <summary>A fresh host, read from the current query string, with nothing recorded.</summary>
        internal static void Reset()
        {
            current = null;
            Recorder.Clear();
        }

        internal void RequestRefresh()
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        internal void RequestRevert()
        {
            RevertRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The host's script interface.</summary>
    public class HostScriptObject
    {
        public object Invoke(string name)
        {
            Recorder.Add("host: " + name);
            return null;
        }
    }

    public class Authenticator
    {
        private string[] permissions;

        internal Authenticator(string[] permissions)
        {
            this.permissions = permissions;
        }

        public bool IsReadyForUse { get; internal set; }

        public event MaxPermissionsChangedEventHandler PermissionsChanged;

        public WebRequest CreateWebRequest(Uri uri)
        {
            return WebRequest.Create(uri);
        }

        public bool HasPermission(string permission)
        {
            return permissions.Contains(permission);
        }

        /// <summary>The host changes the user's granted permissions.</summary>
        internal void Grant(string[] granted)
        {
            permissions = granted;
            PermissionsChanged?.Invoke(this, new MaxPermissionsChangedEventArgs());
        }
    }
}
