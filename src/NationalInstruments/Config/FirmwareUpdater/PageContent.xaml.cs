using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NationalInstruments.Config.FirmwareUpdater.Dialogs;
using NationalInstruments.Config.FirmwareUpdater.Models;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.MAX;

namespace NationalInstruments.Config.FirmwareUpdater {
    /// <summary>
    /// Represents the GUI content of the firmware updater, which includes a group box that 
    /// displays the current firmware version, buttons and text inputs for specifying the new 
    /// firmware file to be downloaded, and buttons for prompting or canceling the update.
    /// </summary>
    public partial class PageContent : UserControl {
        /// <summary>
        /// An instance of the underlying firmware model responsible for queries and making
        /// changes to the firmware on the device.
        /// </summary>
        private FirmwareModel firmwareModel; 

        /// <summary>
        /// Wraps the firmware model to provide extra error-processing functionality not necessary 
        /// for the firmware model itself.
        /// </summary>
        private FirmwareVM firmwareVM;

        /// <summary>
        /// The dialog which contains the progress bar for an ongoing firmware update.
        /// </summary>
        private ProgressDialog progressDlg;

        /// <summary>
        /// The dialog that will notify the user that the firmware update finished successfully.
        /// </summary>
        private OKDialog updateFinishedDialog;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PageContent() {
            firmwareModel = new FirmwareModel();
            InitializeComponent();

            firmwareVM = new FirmwareVM(firmwareModel);
            // The page binds to the view model, not to the model directly, so every binding
            // resolves against firmwareVM.
            this.DataContext = firmwareVM;

            // Creating OKDialog instance so events can be attached and asyncronous operations will succeed.
            updateFinishedDialog = new OKDialog();
            updateFinishedDialog.DataContext = firmwareVM;


            CreateLinkText();

            // Refresh and revert share one handler, so both re-query the version and both report
            // completion to the host.
            ExternalHostApp.Current.RefreshRequested += new EventHandler(ExternalHostApp_RefreshRevertRequested);
            ExternalHostApp.Current.RevertRequested += new EventHandler(ExternalHostApp_RefreshRevertRequested);
            // Progress and result dialogs are opened and closed from UpdateState changes, not from
            // the button handlers.
            firmwareVM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FWVM_PropertyChanged);
        }

        /// <summary>
        /// Click event handler for click events on the Browse button, which prompts the user with
        /// an open file dialog box so the user can select the desired firmware to download.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void BrowseButtonClick(object sender, RoutedEventArgs e) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false; // Allows for only one firmware file to be selected
            // The filter alternates description and pattern separated by '|', so neither localized
            // name may contain '|'. The first pair, *.cfg, is selected by default.
            dlg.Filter = string.Format("{0}|*.cfg|{1}|*.*", StringLibrary.FileTypeFirmwareFile, StringLibrary.FileTypeAllFiles); // Sets the filters for file types to be displayed in the dialog box
            // Silverlight only shows this dialog from a user-initiated handler such as this click.
            // Cancelling returns false.
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value) {
                // Only a confirmed choice replaces the selected file. Cancelling keeps the
                // previous one.
                firmwareVM.FirmwareFile = dlg.File;
            }
        }

        /// <summary>
        /// Click event handler for click events on the Update Firmware button, which prompts the
        /// user for confirmation to proceed with the firmware update process.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void UpdateFirmwareClick(object sender, RoutedEventArgs e) {

            // The text is set before Show so the dialog opens with the confirmation message.
            firmwareVM.ConfirmMessage = StringLibrary.UpdateConfirm;

            firmwareVM.ConfirmDlg.Show();
        }

        /// <summary>
        /// Event handler for PropertyChanged events on the firmware updater's viewmodel, which
        /// is bound to the GUI. This event handler is used to supply functionality to show the 
        /// appropriate prompts at certain states of the firmware update process (such as opening a 
        /// progress bar when firmware loading begins, or opening up a success or failure window when 
        /// the updating finishes).
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void FWVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e){
            if(e.PropertyName == "UpdateState"){
                // Both upload states share one progress dialog. The null check keeps repeated
                // state changes from opening a second one.
                if(firmwareVM.UpdateState == FirmwareModel.FirmwareState.Uploading || 
                    firmwareVM.UpdateState == FirmwareModel.FirmwareState.WaitingForFWUpload){
                    if(progressDlg == null){
                        progressDlg = new ProgressDialog();
                        progressDlg.DataContext = firmwareVM;
                        progressDlg.Show();
                    }
                }
                else if(firmwareVM.UpdateState == FirmwareModel.FirmwareState.Ready){
                    if(progressDlg != null){
                        progressDlg.Close();
                        // Clearing the field lets the next update open a fresh dialog.
                        progressDlg = null;
                    }
                }
                else if(firmwareVM.UpdateState == FirmwareModel.FirmwareState.Error){
                    if(progressDlg != null){
                        progressDlg.Close();
                        progressDlg = null;
                    }
                    // This check is placed here because it's the only place that the message can be displayed reliably.
                    if (firmwareModel.ConnectionErrorMessage == string.Empty) {
                        // In the Error state the dialog is shown only when ConnectionErrorMessage
                        // equals string.Empty. A null or non-empty message shows nothing here.
                        updateFinishedDialog.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the Refresh and Revert request that MAX sends to the firmware
        /// updater.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void ExternalHostApp_RefreshRevertRequested(object sender, EventArgs e) {
            // Re-queries the firmware version on a refresh; on a revert, nothing has to be reset, so this function
            // is sufficient in both cases.
            firmwareModel.QueryFirmwareVersion();
            // This is sent after a refresh as well as a revert, since both events arrive here.
            ExternalHostApp.Current.NotifyRevertComplete();
        }

        /// <summary>
        /// Event handler that informs MAX that the mouse is hovering over the current 
        /// firmware version.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void FirmwareVersion_MouseEnter(object sender, MouseEventArgs e) {
            // These identifiers are passed verbatim to the host. Renaming one changes what the
            // host receives.
            ExternalHostApp.Current.NotifyHoverOverControl("currentFirmware");
        }

        /// <summary>
        /// Event handler that informs MAX that the mouse is hovering over the "load firmware 
        /// file" text box.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void FirmwareFile_MouseEnter(object sender, MouseEventArgs e) {
            ExternalHostApp.Current.NotifyHoverOverControl("selectFile");
        }

        /// <summary>
        /// Event handler that informs MAX that the mouse is hovering over the firmware 
        /// updater's update firmware button.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void UpdateButton_MouseEnter(object sender, MouseEventArgs e) {
            ExternalHostApp.Current.NotifyHoverOverControl("updateFirmware");
        }

        /// <summary>
        /// Splits TextDownloadFirmware on braces to build the link. For example, "Get it {here}
        /// now." gives "Get it ", the link "here" and " now.".
        /// </summary>
        private void CreateLinkText(){
            string[] linkText = StringLibrary.TextDownloadFirmware.Split(new Char[] { '{', '}' });
            // Only exactly one brace pair yields three parts. Text with no braces or extra braces
            // adds nothing, leaving downloadText empty.
            if (linkText.Length == 3)
            {
                Run run_linkPre = new Run(); run_linkPre.Text = linkText[0];
                Hyperlink hyperlink_link = new Hyperlink(); hyperlink_link.Inlines.Add(linkText[1]);
                hyperlink_link.Command = new HyperlinkClickCommand();
                Run run_linkPost = new Run(); run_linkPost.Text = linkText[2];
                Paragraph paragraph_linkContainer = new Paragraph();
                paragraph_linkContainer.Inlines.Add(run_linkPre);
                paragraph_linkContainer.Inlines.Add(hyperlink_link);
                paragraph_linkContainer.Inlines.Add(run_linkPost);
                
                downloadText.Blocks.Add(paragraph_linkContainer);
                
            }
            

        }
    }
}
