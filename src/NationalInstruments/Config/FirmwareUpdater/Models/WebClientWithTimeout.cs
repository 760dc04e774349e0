using System.Net;
using System.Windows.Threading;
using System;

namespace NationalInstruments.Config.FirmwareUpdater.Models {
    /// <summary>
    /// Extends the functionality of the web client to use a dispatcher timer to proc a
    /// timeout on the downloading of data.
    /// </summary>
    public class WebClientWithTimeout {
        DispatcherTimer timeout;
        WebClient webClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeoutInSec">The amount of time in seconds before a timeout should occur</param>
        public WebClientWithTimeout(int timeoutInSec) {
            // DispatcherTimer ticks on the UI thread, so the timeout fires only while that thread
            // is free.
            timeout = new DispatcherTimer();
            // Whole seconds only. For example, 30 gives a 30-second limit.
            timeout.Interval = new TimeSpan(0, 0, timeoutInSec);
        }
        /// <summary>
        /// Initiates a web client connection to obtain string data, with timeout protection and 
        /// a callback function to be assigned to the event of the web client downloading the requested data.
        /// </summary>
        /// <param name="URI">The uri to get data from.</param>
        /// <param name="requestCompleteCallback">This function is called when the requested data 
        /// is obtained</param>
        public void StartRequest(Uri URI, DownloadStringCompletedEventHandler requestCompleteCallback) {
            webClient = new WebClient();
            timeout.Tick += delegate {
                timeout.Stop();
                // Cancelling still raises DownloadStringCompleted with Cancelled set, so the
                // callback runs for a timeout too.
                webClient.CancelAsync();
            };
            webClient.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e) {
                // Stopping here keeps a later Tick from cancelling a request that already
                // finished.
                timeout.Stop();
                requestCompleteCallback(sender, e);
            };
            webClient.DownloadStringAsync(URI);
            // The interval counts from here, after the request is issued.
            timeout.Start();
        }
    }
}
