/*
 * Opens the firmware download link, taken from the resource strings, in another browser window
 * when a bound hyperlink is clicked. The navigation method depends on the browser's reported name.
 */
using System;
using System.Windows.Input;

namespace NationalInstruments.Config.FirmwareUpdater
{
    public class HyperlinkClickCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Executes the download link on a different window, depending on the browser
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // A browser counts as Internet Explorer when its name contains that text; every other
            // browser takes the JavaScript window.open path below.
            if (System.Windows.Browser.HtmlPage.BrowserInformation.Name.Contains("Microsoft Internet Explorer"))
            {
                System.Windows.Browser.HtmlPage.Window.Navigate(new Uri(Resources.StringLibrary.LinkDownloadFirmware), "_newWindow");
            }
            else
            {
                // Firefox and Chrome
                string target = "'"+Resources.StringLibrary.LinkDownloadFirmware+"'";
                // The script passes the link to window.open as the address and, quoted, as the
                // window name; it then runs through the page's Eval.
                string link = "javascript:window.open('"+ Resources.StringLibrary.LinkDownloadFirmware +"' , "+target+")";
                System.Windows.Browser.HtmlPage.Window.Eval(link);
            }
        }
    }
}
