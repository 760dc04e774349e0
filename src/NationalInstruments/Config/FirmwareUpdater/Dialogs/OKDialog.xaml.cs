/*
 * Child window with one OK button, titled from the localized page title; OK sets DialogResult
 * true, which closes it.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Config.FirmwareUpdater.Resources;

namespace NationalInstruments.Config.FirmwareUpdater.Dialogs {
    public partial class OKDialog : ChildWindow {
        public OKDialog() {
            InitializeComponent();
            this.Title = StringLibrary.PageTitleText;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }
    }
}
