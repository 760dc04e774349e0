/*
 * Pins down the rules the firmware update page depends on: how version words are shown, how error
 * codes and progress states map to resource strings, how the UI culture is chosen, and how the
 * page behaves on cancel, failover, an unreachable device and a malformed download text. Model
 * checks call the types directly. Page checks run inside Host.Run with an option string, drive the
 * page with Host.Pump and inspect its named controls. Tests that swap static state restore it in a
 * finally block.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Config.FirmwareUpdater;
using NationalInstruments.Config.FirmwareUpdater.Dialogs;
using NationalInstruments.Config.FirmwareUpdater.Models;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.MAX;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>The rules, branches and error paths that the page rests on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Each expected text ends in a letter and a number after the third field, with d, a, b and
        /// f across these cases.
        /// </summary>
        [Theory]
        [InlineData("0x01C00005", "1.12.0d5")]
        [InlineData("0x01C14002", "1.12.1a2")]
        [InlineData("0x02388010", "2.3.8b16")]
        [InlineData("0x0000FFFF", "0.0.0f16383")]
        public void VersionWordsDecodeWithTheirIdentifierLetter(string word, string shown)
        {
            Assert.Equal(shown, new firmwareUpdateStateFirmwareVersion { version = word }.version);
        }

        /// <summary>
        /// Among these cases only -201166 and -1 have their own text; zero and an unlisted negative
        /// code both fall back to UnknownError.
        /// </summary>
        [Theory]
        [InlineData(-201166, "kErrorFirmwareIsCorrupt")]
        [InlineData(-1, "CommunicationFailedMessage")]
        [InlineData(0, "UnknownError")]
        [InlineData(-12345, "UnknownError")]
        public void ErrorCodesGiveTheirText(int code, string name)
        {
            Assert.Equal(StringLibrary.ResourceManager.GetString(name), FirmwareErrors.GetStringFromCode(code));
        }

        [Fact]
        public void ProgressPercentageFloorsAndIsEmptyWithoutATotalOrWhileRebooting()
        {
            // 512 of 2048 is exactly 25 percent.
            Assert.Equal("25%", new UpdateProgress("writing", 512, 2048).Percentage);
            // 1023 of 1024 is 99.9 percent, so an expected 99% shows the value is floored, not
            // rounded.
            Assert.Equal("99%", new UpdateProgress("verifying", 1023, 1024).Percentage);
            // A total of zero gives an empty string instead of a percentage.
            Assert.Equal("", new UpdateProgress("writing", 0, 0).Percentage);
            // Rebooting hides the percentage even when a total is given.
            Assert.Equal("", new UpdateProgress("rebooting", 5, 10).Percentage);
        }

        [Theory]
        [InlineData("erasing", "ProgressErasing")]
        [InlineData("writing", "ProgressWriting")]
        [InlineData("verifying", "ProgressVerifying")]
        [InlineData("rebooting", "ProgressRebooting")]
        [InlineData("Uploading", "ProgressUploading")]
        [InlineData("uploading", null)]
        public void ProgressStatusFollowsTheStateCaseSensitively(string state, string name)
        {
            // Lower-case "uploading" yields null while "Uploading" has text, so states match
            // case-sensitively and an unmatched state has no status string.
            Assert.Equal(name == null ? null : StringLibrary.ResourceManager.GetString(name), new UpdateProgress(state, 0, 0).StatusString);
        }

        [Theory]
        [InlineData("ja-JP", "en-US", "ja-JP", 12)]
        [InlineData("zh-CN", "en-US", "zh-Hans", 12)]
        [InlineData("it-IT", "ko-KR", "ko-KR", 12)]
        [InlineData("it-IT", "it-IT", "it-IT", 11)]
        public void CultureMatchesExactlyOrAsChildOrElseStaysAsItWas(string culture, string uiCulture, string chosen, double fontSize)
        {
            // Both cultures are set inside the hosted callback before Host.Start, since the checks
            // expect the page to settle the UI culture when it starts.
            Host.Run("simulated=true", () =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
                PageContent page = Host.Start();
                // ja-JP matches exactly, zh-CN resolves to its parent zh-Hans, and it-IT matches
                // nothing, so the UI culture stays ko-KR or it-IT.
                Assert.Equal(chosen, Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal(fontSize, page.FontSize);
            });
        }

        [Fact]
        public void CancellingTheConfirmationStartsNothing()
        {
            Host.RunOnDevice("permissions=firmwareupdate", (device, page) =>
            {
                Host.AskToUpdate(page, "0x01C10002\n");
                Host.Click(Host.Dialog<ConfirmationDialog>(), "CancelButton");
                // Pumping with a condition that never holds gives any late dialog or request time
                // to appear before the checks.
                Host.Pump(() => false, 2);
                Assert.Empty(ChildWindow.OpenWindows);
                Assert.True(Host.Named<Button>(page, "UpdateButton").IsEnabled);
                Assert.Equal(0, device.Count("POST /firmware requestFirmwareUpdate"));
            });
        }

        [Fact]
        public void FailoverStartsFromTheLastWorkingAddress()
        {
            using (var alternate = new TestDevice())
            {
                // Nothing listens on this free port yet, so the page must fall over to the
                // alternate at first.
                int primaryPort = Host.FreePort();
                Host.Run("target=http://127.0.0.1:" + primaryPort + "/&alternates=" + alternate.Url, () =>
                {
                    PageContent page = Host.Start();
                    Host.Pump(() => Host.Version(page) == "1.12.0d5");
                    var primary = new Device.DeviceServer(primaryPort);
                    primary.Start();
                    try
                    {
                        ExternalHostApp.Current.RequestRefresh();
                        // Once the primary is up, the refresh still goes to the alternate as its
                        // second GET, and the primary's log stays empty.
                        Assert.True(Host.Pump(() => alternate.Count("GET /firmware") == 2));
                        Host.Pump(() => false, 1);
                        Assert.Empty(primary.Log);
                    }
                    finally
                    {
                        primary.Stop();
                    }
                });
            }
        }

        [Fact]
        public void AnUnreachableDeviceShowsTheCommunicationFailure()
        {
            // A free port with no listener makes the device unreachable.
            Host.Run("target=http://127.0.0.1:" + Host.FreePort() + "/", () =>
            {
                PageContent page = Host.Start();
                var warning = Host.Named<FrameworkElement>(page, "WarningMessageBox");
                Assert.True(Host.Pump(() => warning.Visibility == Visibility.Visible));
                Assert.Equal(new[] { StringLibrary.CommunicationFailedMessage }, Host.Texts(warning));
            });
        }

        [Fact]
        public void ADownloadTextWithoutOneBracePairAddsNoLink()
        {
            // Replacing this private static field sends every StringLibrary lookup through the
            // override.
            FieldInfo manager = typeof(StringLibrary).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
            object original = manager.GetValue(null);
            manager.SetValue(null, new DownloadTextWithoutLink());
            try
            {
                Host.Run("simulated=true", () =>
                {
                    PageContent page = Host.Start();
                    Assert.Empty(Host.Named<RichTextBox>(page, "downloadText").Blocks);
                });
            }
            finally
            {
                // Restoring the shared static keeps later tests from seeing the override.
                manager.SetValue(null, original);
            }
        }

        private class DownloadTextWithoutLink : ResourceManager
        {
            /// <summary>
            /// Captured at construction, before the field is swapped, so it still holds the
            /// original manager and lookups cannot loop back into the override.
            /// </summary>
            private readonly ResourceManager strings = StringLibrary.ResourceManager;

            public override string GetString(string name, CultureInfo culture)
            {
                // The text has two brace pairs rather than one, so the page is expected to build
                // no link and, per the assertion, no blocks at all.
                return name == "TextDownloadFirmware" ? "Get it {here} {now}." : strings.GetString(name, culture);
            }
        }
    }
}
