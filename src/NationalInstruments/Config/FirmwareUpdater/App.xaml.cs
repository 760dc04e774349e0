using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.MAX;

namespace NationalInstruments.Config.FirmwareUpdater
{
    /// <summary>
    /// Silverlight application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Keys are the UI cultures the updater can switch to. Japanese, Korean and Chinese get
        /// size 12, the others 11.
        /// </summary>
        private static Dictionary<string, int> supportedCulturesAndFontSize = new Dictionary<string, int>() { 
                {"en-US", 11}, {"de-DE", 11}, {"fr-FR", 11}, {"ja-JP", 12}, {"ko-KR", 12}, {"zh-Hans", 12} };

        /// <summary>
        /// Constructor.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        /// <summary>
        /// Accepts an exact match, a sibling under the same parent, or a child. For example, de-AT
        /// selects de-DE because both have parent de. With no match the UI culture is left
        /// unchanged.
        /// </summary>
        private static void InitCurrentUICulture() {
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            CultureInfo defaultCI;
            foreach (string name in supportedCulturesAndFontSize.Keys) {
                defaultCI = new CultureInfo(name);
                // if it's equal to, or a child of, a default culture, then sets the current culture to the default
                // culture.
                if (ci.Equals(defaultCI) || ci.Parent.Equals(defaultCI.Parent)
                    || ci.Parent.Equals(defaultCI)) {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = defaultCI;
                    break;
                }
            }
        }

        /// <summary>
        /// Application startup event handler. Gets called when MAX or the device plugin requests
        /// the app to run.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // This must run before PageContent is built, because its constructor already reads
            // resource strings through the current UI culture.
            InitCurrentUICulture();

            PageContent content = new PageContent();
            // The page subscribes to host events in its constructor, so it exists before
            // communication starts.
            ExternalHostApp.Current.StartExternalCommunication();

            string cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            // After a match in InitCurrentUICulture the name is always a key. Otherwise the
            // default font size stays.
            if (supportedCulturesAndFontSize.ContainsKey(cultureName)) {
                content.FontSize = supportedCulturesAndFontSize[cultureName];
            }

            this.RootVisual = content;
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        // Code to execute if a non-caught fatal Exception occurs
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the error using
            // a message box.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                MessageBox.Show(StringLibrary.UnknownError);
            }
        }
    }
}
