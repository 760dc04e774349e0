/*
 * Child window asking the user to confirm; OK sets DialogResult true and Cancel false, and in
 * Silverlight setting it closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Config.FirmwareUpdater.Resources;

namespace NationalInstruments.Config.FirmwareUpdater.Dialogs {
    public partial class ConfirmationDialog : ChildWindow {
        public ConfirmationDialog() {
            InitializeComponent();
            // Hides the title-bar close button, so the choice goes through OK or Cancel.
            this.HasCloseButton = false;
            this.Title = StringLibrary.PageTitleText;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }
    }
}
