using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using NationalInstruments.Config.FirmwareUpdater.Resources;

namespace NationalInstruments.Config.FirmwareUpdater.Dialogs
{
    /// <summary>
    /// dialog with progress bar
    /// </summary>
    public partial class ProgressDialog : ChildWindow
    {
        public ProgressDialog()
        {
            InitializeComponent();

            // The dialog uses the page title rather than a title of its own.
            this.Title = StringLibrary.PageTitleText;
            // do not allow users to close the dialog
            this.HasCloseButton = false;
        }
    }
}
