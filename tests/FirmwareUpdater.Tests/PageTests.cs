/*
 * Each test starts the page through Host, either simulated or against a TestDevice on loopback. It
 * then pumps the dispatcher until the page reaches the expected state and checks visible texts,
 * named controls, open child windows, the device's request log and the recorded calls. Mid-test
 * changes to the device's status and version, the host's permissions and the file dialog's answer
 * drive the later steps.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using NationalInstruments.Config.FirmwareUpdater;
using NationalInstruments.Config.FirmwareUpdater.Dialogs;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.MAX;
using NationalInstruments.Config.ObjectModel;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>What the page does, one test each, as the host starts and uses it.</summary>
    public class PageTests
    {
        [Fact]
        public void StartPicksTheSiblingCultureAndItsFontSizeAndStartsCommunication()
        {
            Host.Run("simulated=true", () =>
            {
                // Only the format culture is set to de-AT; the assertion expects startup to choose
                // de-DE as the UI culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
                PageContent page = Host.Start();
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal(11, page.FontSize);
                Assert.Same(page, Application.Current.RootVisual);
                Assert.True(ExternalHostApp.Current.Authenticator.IsReadyForUse);
            });
        }

        [Fact]
        public void TheDevicesVersionShowsDecoded()
        {
            Host.RunOnDevice("", (device, page) =>
            {
                // Read before any pump, so no device answer can have been handled yet and the
                // loading text still shows.
                Assert.Equal(StringLibrary.LoadingFirmware, Host.Version(page));
                Assert.True(Host.Pump(() => Host.Version(page) == "1.12.0d5"));
            });
        }

        [Fact]
        public void ASimulatedDeviceShowsNoVersionMakesNoCallAndKeepsBrowseDisabled()
        {
            Host.RunOnDevice("simulated=TRUE", (device, page) =>
            {
                // The condition is never true, so this pumps a full two seconds, letting any
                // request reach the device before its log is checked; the upper-case TRUE must
                // still count as simulated.
                Host.Pump(() => false, 2);
                Assert.Equal(StringLibrary.VersionNotAvailable, Host.Version(page));
                Assert.False(Host.Named<Button>(page, "BrowseButton").IsEnabled);
                Assert.Equal(0, device.Count("GET /firmware"));
            });
        }

        [Fact]
        public void AChosenFileShowsAndEnablesUpdateAndCancellingKeepsIt()
        {
            Host.RunOnDevice("permissions=firmwareupdate", (device, page) =>
            {
                Host.Pump(() => Host.Version(page) == "1.12.0d5");
                Assert.False(Host.Named<Button>(page, "UpdateButton").IsEnabled);
                Host.ChooseFile(page, "0x01C10002\n");
                string chosen = Host.Named<TextBox>(page, "FileText").Text;
                Assert.EndsWith(".cfg", chosen);
                Assert.True(Host.Named<Button>(page, "UpdateButton").IsEnabled);
                // The filter pairs two localized names with *.cfg and *.*, and the stub dialog
                // recorded it as the latest call.
                Assert.Equal("file dialog: " + StringLibrary.FileTypeFirmwareFile + "|*.cfg|" + StringLibrary.FileTypeAllFiles + "|*.*", Recorder.Calls.Last());

                // A null answer cancels the stub dialog, and the path chosen before must stay.
                OpenFileDialog.Answer = null;
                Host.Click(page, "BrowseButton");
                Assert.Equal(chosen, Host.Named<TextBox>(page, "FileText").Text);
            });
        }

        [Fact]
        public void AnUpdateRunsToTheNewVersionClosesProgressAndTellsTheHost()
        {
            Host.RunOnDevice("permissions=firmwareupdate", (device, page) =>
            {
                Host.AskToUpdate(page, "0x01C10002\nimage\n");
                // The confirmation is found among this thread's open child windows; its visible
                // TextBlocks must include the confirm text.
                Assert.Contains(StringLibrary.UpdateConfirm, Host.Texts(Host.Dialog<ConfirmationDialog>()));
                Host.Click(Host.Dialog<ConfirmationDialog>(), "OKButton");

                Assert.True(Host.Pump(() => Host.Dialog<ProgressDialog>() != null));
                // Thirty seconds, twice the default, for the upload to finish and the new version
                // to show.
                Assert.True(Host.Pump(() => Host.Version(page) == "1.12.1d2", 30));
                // Result unchecked: the assertion after it fails if the progress dialog is still
                // open.
                Host.Pump(() => Host.Dialog<ProgressDialog>() == null);
                Assert.Empty(ChildWindow.OpenWindows);
                Assert.True(Host.Told("host: OnFirmwareRebootComplete"));
                Assert.Equal(1, device.Count("POST /firmware/upload"));
            });
        }

        [Fact]
        public void ARefusedUpdateShowsTheFailureAndCancelsOnTheDevice()
        {
            Host.RunOnDevice("permissions=firmwareupdate", (device, page) =>
            {
                Host.AskToUpdate(page, "not a firmware image\n");
                Host.Click(Host.Dialog<ConfirmationDialog>(), "OKButton");

                // General text, a blank line, then the specific error, all in one TextBlock, since
                // Texts gives one entry per TextBlock.
                string failure = StringLibrary.UpdateFailed + "\n\n" + StringLibrary.kErrorInvalidFirmwareFileUploaded;
                Assert.True(Host.Pump(() => Host.Dialog<OKDialog>() != null && Host.Texts(Host.Dialog<OKDialog>()).Contains(failure)));
                Assert.Null(Host.Dialog<ProgressDialog>());
                // The cancel may arrive after the dialog, so the log is pumped for rather than
                // read once.
                Assert.True(Host.Pump(() => device.Count("POST /firmware cancelFirmwareUpdate") == 1));
                Host.Click(Host.Dialog<OKDialog>(), "OKButton");
                Assert.Empty(ChildWindow.OpenWindows);
            });
        }

        [Fact]
        public void ADamagedDeviceShowsItsErrorAndUnknownVersionUntilItAnswersWell()
        {
            Host.RunOnDevice("permissions=firmwareupdate", (device, page) =>
            {
                // Collapsed before any answer is handled; the device starts with the non-zero
                // status passed as RunOnDevice's last argument.
                var warning = Host.Named<FrameworkElement>(page, "WarningMessageBox");
                Assert.Equal(Visibility.Collapsed, warning.Visibility);
                Assert.True(Host.Pump(() => warning.Visibility == Visibility.Visible));
                Assert.Equal(new[] { StringLibrary.kErrorCouldNotDownloadFirmwareHWDamaged }, Host.Texts(warning));
                Assert.Equal(StringLibrary.Unknown, Host.Version(page));

                // Nothing in the test asks again, so the warning hides only if the page itself
                // requests once more after the status turns to 0.
                device.Server.Status = 0;
                Assert.True(Host.Pump(() => warning.Visibility == Visibility.Collapsed));
                Assert.Equal("1.12.0d5", Host.Version(page));
            }, -200962);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnAlternateAnswersWhenThePrimaryIsDownAndIsStoredAsLastWorking(bool primaryStaysSilent)
        {
            // A silent primary takes the connection and never answers, so the timeout cancels the request.
            using (var silent = new TcpListener(IPAddress.Loopback, 0))
            using (var device = new TestDevice())
            {
                silent.Start();
                // True: the silent listener's port, which accepts but never replies; false: a port
                // freed again, where the connection is refused.
                int port = primaryStaysSilent ? ((IPEndPoint)silent.LocalEndpoint).Port : Host.FreePort();
                string primary = "http://127.0.0.1:" + port + "/";
                // Both addresses go in the query; the working device is only the alternate.
                Host.Run("target=" + primary + "&alternates=" + device.Url, () =>
                {
                    PageContent page = Host.Start();
                    Assert.True(Host.Pump(() => Host.Version(page) == "1.12.0d5"));
                    Assert.Equal(new Uri(device.Url), ExternalHostApp.Current.LastWorkingTargetHostUri);
                });
            }
        }

        [Fact]
        public void ARefreshShowsTheDevicesNewVersionAndReportsCompletion()
        {
            Host.RunOnDevice("", (device, page) =>
            {
                Host.Pump(() => Host.Version(page) == "1.12.0d5");
                // The device now reports another raw version; the refresh below must make the page
                // show it as 1.12.1d2.
                device.Server.Version = "0x01C10002";
                ExternalHostApp.Current.RequestRefresh();
                // Checked before any pump, so RequestRefresh records the completion itself, while
                // the new version needs the dispatcher.
                Assert.True(Host.Told("host: NotifyRevertComplete"));
                Assert.True(Host.Pump(() => Host.Version(page) == "1.12.1d2"));
            });
        }

        [Fact]
        public void WithoutPermissionNoPermissionShowsUntilTheHostGrantsIt()
        {
            Host.RunOnDevice("", (device, page) =>
            {
                var update = Host.Named<Button>(page, "UpdateButton");
                // Visible at first; it collapses once the page has applied the missing permission.
                Assert.Equal(Visibility.Visible, update.Visibility);
                Assert.True(Host.Pump(() => update.Visibility == Visibility.Collapsed));
                Assert.Contains(StringLibrary.NoPermission, Host.Texts(page));

                ExternalHostApp.Current.Authenticator.Grant(new[] { "firmwareupdate" });
                Assert.True(Host.Pump(() => update.Visibility == Visibility.Visible));
                Assert.DoesNotContain(StringLibrary.NoPermission, Host.Texts(page));
            });
        }

        [Fact]
        public void HoversTellTheHostWhichControl()
        {
            Host.Run("simulated=true", () =>
            {
                PageContent page = Host.Start();
                foreach (string name in new[] { "VersionText", "FileText", "UpdateButton" })
                {
                    // Raises each hover directly; the expected calls name the controls in the same
                    // order.
                    Host.Named<FrameworkElement>(page, name).RaiseMouseEnter();
                }
                Assert.Equal(
                    new[] { "host: NotifyHoverOverControl currentFirmware", "host: NotifyHoverOverControl selectFile", "host: NotifyHoverOverControl updateFirmware" },
                    Recorder.Calls);
            });
        }

        [Theory]
        [InlineData("Microsoft Internet Explorer", "browser: Navigate {0} _newWindow")]
        [InlineData("Netscape", "browser: Eval javascript:window.open('{0}' , '{0}')")]
        public void TheDownloadLinkOpensTheDownloadPageInANewWindow(string browser, string call)
        {
            Host.Run("simulated=true", () =>
            {
                // Set before start; the expected call depends on the browser name: one navigates
                // to a new window, the other runs window.open through Eval.
                HtmlPage.BrowserInformation.Name = browser;
                PageContent page = Host.Start();
                // Single throws unless the download text holds exactly one paragraph with exactly
                // one hyperlink.
                Hyperlink link = Host.Named<RichTextBox>(page, "downloadText").Blocks.OfType<Paragraph>().Single().Inlines.OfType<Hyperlink>().Single();
                link.Command.Execute(null);
                Assert.Equal(new[] { string.Format(call, StringLibrary.LinkDownloadFirmware) }, Recorder.Calls);
            });
        }

        [Fact]
        public void AnExceptionEscapingADispatchedCallShowsUnknownError()
        {
            Host.Run("simulated=true", () =>
            {
                // Built but not started; the dispatcher passes a thrown exception on only while
                // Application.Current is set, which this test relies on the new App doing.
                new App();
                Dispatcher.Current.BeginInvoke(() => { throw new InvalidOperationException(); });
                // The app is expected to answer with a message box of the unknown-error text,
                // which Recorder logs.
                Assert.True(Host.Pump(() => Host.Told("message box: " + StringLibrary.UnknownError)));
            });
        }

        [Fact]
        public void TheViewsStringsComeFromTheStringLibraryThroughL10N()
        {
            Host.Run("simulated=true", () =>
            {
                PageContent page = Host.Start();
                Assert.Contains(StringLibrary.GeneralGroupCaption, Host.Texts(page));
                Assert.Equal(StringLibrary.ButtonUpdateFirmware, Host.Named<Button>(page, "UpdateButton").Content);
                // The view's L10N resource must use StringLibrary's ResourceManager and culture,
                // so bound texts match the library's.
                ILocalizationSource source = (ILocalizationSource)page.Resources["L10N"];
                Assert.Same(StringLibrary.ResourceManager, source.ResourceManager);
                Assert.Equal(StringLibrary.Culture, source.Culture);
            });
        }

        [Fact]
        public void ThePageHoldsTheFirmwarePage()
        {
            Host.Run("simulated=true", () =>
            {
                // Built directly rather than through Host.Start; its LayoutRoot must hold exactly
                // one PageContent, which shows the simulated version text once pumped.
                var page = new Page();
                PageContent content = Assert.IsType<PageContent>(Host.Named<Grid>(page, "LayoutRoot").Children.Single());
                Assert.True(Host.Pump(() => Host.Version(content) == StringLibrary.VersionNotAvailable));
            });
        }
    }
}
