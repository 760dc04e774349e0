/*
 * Runs a device firmware update over HTTP from a browser-hosted page and exposes its progress
 * through State, FirmwareUpdateState and UpdateStatusMessage for data binding. StartQuery starts a
 * one-second timer and a GET of /firmware to read the current version. RequestFirmwareUpdate posts
 * the file length, keeps the returned request identifier and then calls UploadFirmware, which
 * posts a multipart body holding that identifier and the file. Each timer tick then polls progress
 * while State is UpdateInProgress or Rebooting, until the device reports normal operation. Version
 * and progress queries fall back through the host's primary and alternate addresses, tracked in
 * targetHostUris and uriListOffset, and keep the address that answered as CurrentUri. Every reply
 * status goes through HandleErrors, which turns any nonzero code into the Error state with a
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Xml.Serialization;
using NationalInstruments.Config.MAX;

namespace NationalInstruments.Config.FirmwareUpdater.Models
{
    public class FirmwareModel : INotifyPropertyChanged
    {
        public enum FirmwareState
        {
            Ready,
            WaitingForFWUpload,
            UpdateInProgress,
            Rebooting,
            Uploading,
            Error,
            Initializing,
        }

        #region Constants
        /// <summary>
        /// Status written into a result when a request or its parse fails, so that HandleErrors
        /// treats communication failures the same way as device-reported error codes.
        /// </summary>
        private const int COMMERROR = -1;
        /// <summary>
        /// {0} is the firmware file length in bytes; for example, a 1048576-byte file yields
        /// totalDataLength="1048576". GetRequestUpdateStreamCallback fills it in.
        /// </summary>
        private const string RequestUpdate = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " +
        "<requestFirmwareUpdate totalDataLength=\"{0}\" />";
        /// <summary>
        /// {0} is the requestIdentifier returned by the update request.
        /// </summary>
        private const string CancelUpdate = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " +
        "<cancelFirmwareUpdate requestIdentifier=\"{0}\" />";
        #endregion

        #region Fields
        /// <summary>
        /// Created only by StartQuery, and only when the device is not simulated; it ticks once per
        /// second into UpdateProgressTimerTick.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Set by RequestFirmwareUpdate and read later by the stream callbacks, which use its
        /// length for the request and its name and bytes for the upload.
        /// </summary>
        private FileInfo firmwareFile;
        private int simulateProgress;
        /// <summary>
        /// The last parsed device reply; HandleErrors reads its status string.
        /// </summary>
        private firmwareUpdateState updateState;
        private string connectionErrorMessage;
        private string updateStatusMessage;
        /// <summary>
        /// Recorded when progress first reports "rebooting"; the timer gives up on the reboot 75
        /// seconds after it.
        /// </summary>
        private DateTime rebootStartTime;
        /// <summary>
        /// Returned by the update request and echoed back in the upload and cancel messages.
        /// </summary>
        private string requestIdentifier;
        /// <summary>
        /// The flags on this line and the next keep a timer tick from starting a second query while
        /// one is pending; each query method sets its flag and its completion handler clears it.
        /// </summary>
        private bool currentlyQueryingFWVersion = false;
        private bool currentlyQueryingFWProgress = false;
        /// <summary>
        /// The address that last answered; the CurrentUri setter also stores it on the host app as
        /// its last working address.
        /// </summary>
        private Uri currentUri;
        /// <summary>
        /// Index into targetHostUris of the address being tried in the current query round.
        /// </summary>
        private int uriListOffset = 0;

        private string simulateFWVersionResponse =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " +
            "<firmwareUpdateState state=\"normalOperation\" status=\"0\"> " +
            "<version name=\"firmwareImageOne.cfg\" version=\"0x01C00005\" /> " +
             "</firmwareUpdateState>";
        private string simulateRequestUpdateResult = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " +
            "<requestFirmwareUpdate requestIdentifier=\"01234567-89AB-" +
             "CDEF-0123-456789ABCDEF\" status=\"0\" />";
        private string simulateUploadResult = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<uploadFirmware status=\"0\" />";
        private string simulateProgressResult = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> " +
             "<firmwareUpdateState state=\"{2}\" status=\"0\"> " +
            "<progress byte=\"{0}\" of=\"{1}\" /> " + "</firmwareUpdateState>";
        private string simulateVersion = "0x01C00005";
        /// <summary>
        /// Stays Initializing until StartQuery sets Ready.
        /// </summary>
        private FirmwareState state = FirmwareState.Initializing;
        /// <summary>
        /// Rebuilt by refreshURIList with the current address first, followed by the other host
        /// addresses.
        /// </summary>
        private List<Uri> targetHostUris = new List<Uri>();
        #endregion

        #region Constructors
        /// <summary>
        /// Takes the initial address from the host app and reads the simulation flag from the page
        /// query string before any query runs.
        /// </summary>
        public FirmwareModel()
        {
            FirmwareUpdateState = new firmwareUpdateState();
            currentUri = ExternalHostApp.Current.TargetHostUri;
            SetIfTheDeviceIsSimulated();
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Set once, from the page query string, by SetIfTheDeviceIsSimulated.
        /// </summary>
        public bool IsSimulated { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting the same state
        /// twice notifies once.
        /// </summary>
        public FirmwareState State
        {
            get { return this.state; }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// The setter announces the change under the name "UpdateProgress" rather than this
        /// property's own name, so bindings must listen for that name.
        /// </summary>
        public firmwareUpdateState FirmwareUpdateState
        {
            get
            {
                return this.updateState;
            }

            set
            {
                this.updateState = value;
                NotifyPropertyChanged("UpdateProgress");
            }
        }

        /// <summary>
        /// Raises no change notification; readers pick up the new value only on their next read.
        /// </summary>
        public string ConnectionErrorMessage
        {
            get { return this.connectionErrorMessage; }
            set { this.connectionErrorMessage = value; }
        }

        public string UpdateStatusMessage
        {
            get { return this.updateStatusMessage; }
            set
            {
                this.updateStatusMessage = value;
                NotifyPropertyChanged("UpdateStatusMessage");
            }
        }

        /// <summary>
        /// Writing this also records the value on the host app, so every switch to an address that
        /// answered is persisted there.
        /// </summary>
        private Uri CurrentUri
        {
            get
            {
                return currentUri;
            }

            set
            {
                currentUri = value;
                ExternalHostApp.Current.LastWorkingTargetHostUri = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// In simulation, fills in the version "simulated" and goes to Ready with no timer and no
        /// network traffic. Otherwise State becomes Ready at once, before the version reply
        /// arrives, and the completion handler may later move it to Error.
        /// </summary>
        public void StartQuery()
        {
            if (IsSimulated == true)
            {
                firmwareUpdateState tmp = new firmwareUpdateState();
                tmp.version = new firmwareUpdateStateFirmwareVersion();
                tmp.version.version = "simulated";
                this.FirmwareUpdateState = tmp;
                this.State = FirmwareState.Ready;
                return;
            }
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += UpdateProgressTimerTick;
            timer.Start();
            QueryFirmwareVersion();
            this.State = FirmwareState.Ready;
        }

        /// <summary>
        /// Puts the current address first and restarts the round at index 0. For example, with
        /// primary A, alternates [B, C] and current B, the list becomes [B, A, C]; if current were
        /// D, not in the list, it resets to A, giving [A, B, C]. Remove drops only the first match,
        /// so an address listed twice still appears later in the list.
        /// </summary>
        public void refreshURIList()
        {
            targetHostUris.Clear();
            targetHostUris.Add(ExternalHostApp.Current.TargetHostUri);
            targetHostUris.AddRange(ExternalHostApp.Current.AlternateTargetHostUris);

            if (!targetHostUris.Contains(CurrentUri))
            {
                CurrentUri = ExternalHostApp.Current.TargetHostUri;
            }

            targetHostUris.Remove(CurrentUri);
            targetHostUris.Insert(0, CurrentUri);
            uriListOffset = 0;
        }

        public void QueryFirmwareVersion()
        {
            // A query still pending makes this call a no-op; the next timer tick in Error state
            // tries again.
            if (this.currentlyQueryingFWVersion)
            {
                return;
            }

            refreshURIList();

            QueryFirmwareVersion(CurrentUri);
        }

        /// <summary>
        /// Issues a GET of the address plus "/firmware". DownloadFirmwareVersionCompleted receives
        /// the reply, and any exception while starting the request sets Error with the generic
        /// failure message.
        /// </summary>
        public void QueryFirmwareVersion(Uri targetUri) 
        {
            try
            {
                currentlyQueryingFWVersion = true;
                WebClientWithTimeout client = new WebClientWithTimeout(5);            
                client.StartRequest(new Uri(targetUri.AbsoluteUri + @"/firmware"),
                DownloadFirmwareVersionCompleted);
            }
            catch (Exception)
            {
                UpdateStatusMessage = Resources.StringLibrary.UpdateFailed + "\n\n" +
                        Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                State = FirmwareState.Error;
            }
        }

        /// <summary>
        /// On a reply, adopts the address at uriListOffset as current and parses it. On failure,
        /// moves to the next address and returns at once, leaving State untouched. For example,
        /// with [A, B, C], a failure from A queries B; if B answers, CurrentUri becomes B.
        /// </summary>
        private void DownloadFirmwareVersionCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            currentlyQueryingFWVersion = false;
            // A request the timeout cancelled counts as failed, so the next address is tried.
            if (e.Error == null && !e.Cancelled)
            {
                if (uriListOffset < targetHostUris.Count 
                    && CurrentUri != targetHostUris[uriListOffset])
                {
                        CurrentUri = targetHostUris[uriListOffset];
                }
               XmlSerializer ser = new XmlSerializer(typeof(firmwareUpdateState));
                try 
                {
                    this.FirmwareUpdateState =
                    ser.Deserialize(new StringReader(e.Result)) as firmwareUpdateState;
                }
                catch(Exception)
                {
                    // Deserialization did not replace the object, so the error code goes on the
                    // previous state object.
                    FirmwareUpdateState.status = COMMERROR.ToString();
                }

            }
            else
            {
                if (uriListOffset + 1 < targetHostUris.Count)
                {
                    uriListOffset++;
                    QueryFirmwareVersion(targetHostUris[uriListOffset]);
                    return;
                }
                else
                {
                    // All addresses have failed, so the communication error code goes into the
                    // status read below.
                    FirmwareUpdateState.status = COMMERROR.ToString();
                }
            }
            // Starts from Ready; HandleErrors overwrites it with Error only for a nonzero status,
            // and its message output is not used here.
            FirmwareState nextState = FirmwareState.Ready;
            string errorString = string.Empty;
            if (!HandleErrors(FirmwareUpdateState.status, ref nextState, ref errorString))
            {
                // The connection message holds only the code's text, without the "update failed"
                // prefix used for update messages.
                ConnectionErrorMessage = 
                    FirmwareErrors.GetStringFromCode(Int32.Parse(FirmwareUpdateState.status));
            }
            else
            {
                ConnectionErrorMessage = String.Empty;
            }
            this.State = nextState;
            
        }

        /// <summary>
        /// Stores the file for the later callbacks and starts the chain: request stream, then
        /// GetRequestUpdateStreamCallback, then the response, then
        /// GetUpdateRequestResponseCallback, then UploadFirmware. Nothing is sent unless the host's
        /// authenticator reports ready for use.
        /// </summary>
        public void RequestFirmwareUpdate(FileInfo firmwareFileToUpload)
        {
            this.firmwareFile = firmwareFileToUpload;
            if (ExternalHostApp.Current.Authenticator.IsReadyForUse == true)
            {
                try
                {
                    WebRequest httpRequest = ExternalHostApp.Current.Authenticator.CreateWebRequest(
                        new Uri(CurrentUri.AbsoluteUri + "/firmware"));

                    httpRequest.Method = "POST";
                    httpRequest.ContentType = "text/xml; charset=UTF-8";
                    httpRequest.BeginGetRequestStream(GetRequestUpdateStreamCallback, httpRequest);
                }
                catch (Exception)
                {
                    this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed
                        + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                    this.State = FirmwareState.Error;
                }
            }
            else
            {
                this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed
                        + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                this.State = FirmwareState.Error;
            }
        }

        /// <summary>
        /// Writes the update request, with the file length filled in, as UTF-8 and closes the
        /// stream before asking for the response.
        /// </summary>
        private void GetRequestUpdateStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                WebRequest request = (WebRequest)asynchronousResult.AsyncState;
                Stream postData = request.EndGetRequestStream(asynchronousResult);
                string content = string.Format(FirmwareModel.RequestUpdate, this.firmwareFile.Length);
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] byteStream = encoding.GetBytes(content);
                postData.Write(byteStream, 0, byteStream.Length);
                postData.Close();
                request.BeginGetResponse(GetUpdateRequestResponseCallback, request);
            }
            catch (Exception)
            {
                this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed 
                    + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                this.State = FirmwareState.Error;
            }
        }

        /// <summary>
        /// Defaults to WaitingForFWUpload with the progress message. A failed response or parse
        /// becomes status -1 and so leads to Error.
        /// </summary>
        private void GetUpdateRequestResponseCallback(IAsyncResult asynchronousResult)
        {
            WebRequest request = (WebRequest)asynchronousResult.AsyncState;
            HttpWebResponse webResponse;
            FirmwareState newState = FirmwareState.WaitingForFWUpload;
            string message = Resources.StringLibrary.ProgressMessage;
            requestFirmwareUpdate firmwareRequest = new requestFirmwareUpdate();

            try
            {
                using (webResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                    Stream dataStream = webResponse.GetResponseStream();
                    XmlSerializer ser = new XmlSerializer(typeof(requestFirmwareUpdate));
                    firmwareRequest = ser.Deserialize(dataStream) as requestFirmwareUpdate;
                }
            }
            catch (Exception)
            {
                firmwareRequest.status = COMMERROR.ToString();
            }

            // Stored whatever the status is, so a later cancel uses whatever identifier this reply
            // carried.
            requestIdentifier = firmwareRequest.requestIdentifier;

            // The upload begins only on status 0, after State is set, so the states its own
            // callbacks set are not overwritten.
            bool accepted = HandleErrors(firmwareRequest.status, ref newState, ref message);

            this.State = newState;
            this.UpdateStatusMessage = message;
            if (accepted)
            {
                UploadFirmware();
            }
        }

        /// <summary>
        /// Posts the cancel message with the stored request identifier to the current address;
        /// failures while starting are ignored and State is not changed.
        /// </summary>
        public void CancelFirmwareUpdate()
        {
            try
            {
                WebClient client = new WebClient();
                client.UploadStringCompleted += CancelFirmwareUpdateRequestCompleted;
                string cancelMessage = string.Format(FirmwareModel.CancelUpdate, requestIdentifier);
                client.UploadStringAsync(new Uri(CurrentUri.AbsoluteUri + @"/firmware")
                    , cancelMessage);
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Only parses the reply; neither its content nor any parse failure changes State or
        /// messages.
        /// </summary>
        private void CancelFirmwareUpdateRequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(cancelFirmwareUpdate));
                ser.Deserialize(new StringReader(e.Result));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses a new GUID as the multipart boundary and stores it only in ContentType.
        /// GetUploadFirmwareStreamCallback recovers it from there, so the two must stay in step.
        /// </summary>
        public void UploadFirmware()
        {
            if (ExternalHostApp.Current.Authenticator.IsReadyForUse == true)
            {
                try
                {
                    WebRequest uploadRequest = ExternalHostApp.Current.Authenticator.CreateWebRequest(
                        new Uri(CurrentUri.AbsoluteUri + "firmware/upload"));

                    string boundary = System.Guid.NewGuid().ToString();
                    uploadRequest.ContentType =
                        string.Format("multipart/form-data; boundary={0}", boundary);
                    uploadRequest.Method = "POST";
                    uploadRequest.BeginGetRequestStream(GetUploadFirmwareStreamCallback, uploadRequest);
                }
                catch (Exception)
                {
                    this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed
                        + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                    this.State = FirmwareState.Error;
                }
            }
            else
            {
                this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed
                    + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                this.State = FirmwareState.Error;
            }
        }

        private void GetUploadFirmwareStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                WebRequest request = (WebRequest)asynchronousResult.AsyncState;
                // The text after the first '=' is the boundary; "multipart/form-data;
                // boundary=abc" yields "abc", because a GUID string contains no '='.
                string boundary = request.ContentType.Substring(request.ContentType.IndexOf('=') + 1);
                string boundaryString = string.Format("--{0}", boundary);
                string lastBoundaryString = boundaryString + "--";
                // The state changes to Uploading before any bytes are written, so the timer stops
                // polling until the response callback sets the next state.
                this.State = FirmwareState.Uploading;

                // The body has a "request" part holding the uploadFirmware XML with the
                // identifier, then a binary part carrying the file under its own name, and ends
                // with the closing boundary written below.
                StringBuilder beginPost = new StringBuilder();
                beginPost.Append(boundaryString + "\r\n");
                beginPost.Append(@"Content-Disposition: form-data; name=""request""" + "\r\n");
                beginPost.Append(@"Content-Type: text/xml" + "\r\n");
                beginPost.Append("\r\n");
                beginPost.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>" + "\r\n");
                beginPost.Append(@"<uploadFirmware requestIdentifier=""" + requestIdentifier + @""" />" + "\r\n");
                beginPost.Append("\r\n");
                beginPost.Append(boundaryString + "\r\n");
                beginPost.Append(@"Content-Disposition: form-data; name=""" + this.firmwareFile.Name
                    + @"""; filename=""" + this.firmwareFile.Name + @"""" + "\r\n");
                beginPost.Append(@"Content-Type: application/octet-stream" + "\r\n");
                beginPost.Append("Content-Transfer-Encoding: binary" + "\r\n");
                beginPost.Append("\r\n");

                // The whole file is read into memory, sized by FileInfo.Length, before the request
                // stream is obtained.
                byte[] buffer = new byte[firmwareFile.Length];
                using (FileStream fileStream = firmwareFile.OpenRead())
                {
                    fileStream.Read(buffer, 0, (int)firmwareFile.Length);
                }

                StringBuilder endPost = new StringBuilder();
                endPost.Append("\r\n");
                endPost.Append(lastBoundaryString + "\r\n");

                Stream outputStream = request.EndGetRequestStream(asynchronousResult);
                byte[] beginBytes = Encoding.UTF8.GetBytes(beginPost.ToString());
                outputStream.Write(beginBytes, 0, beginBytes.Length);
                // Replacing the state object between the header and the file bytes raises the
                // "UpdateProgress" notification with the state "Uploading".
                this.FirmwareUpdateState = new firmwareUpdateState { state = "Uploading" };
                outputStream.Write(buffer, 0, buffer.Length);
                outputStream.Write(Encoding.UTF8.GetBytes(endPost.ToString()), 0, endPost.Length);
                outputStream.Close();

                request.BeginGetResponse(GetUploadFirmwareResponseCallback, request);
            }
            catch (Exception)
            {
                this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed
                    + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                this.State = FirmwareState.Error;
            }
        }

        /// <summary>
        /// Defaults to UpdateInProgress, which makes the timer start polling progress. A nonzero or
        /// failed status moves to Error and also sends a cancel for the stored request identifier.
        /// </summary>
        private void GetUploadFirmwareResponseCallback(IAsyncResult asynchronousResult)
        {
            WebRequest request = (WebRequest)asynchronousResult.AsyncState;
            HttpWebResponse webResponse;
            uploadFirmware uploadResponse = new uploadFirmware();
            FirmwareState newState = FirmwareState.UpdateInProgress;
            string message = Resources.StringLibrary.ProgressMessage;

            try
            {
                using (webResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                    Stream dataStream = webResponse.GetResponseStream();
                    XmlSerializer ser = new XmlSerializer(typeof(uploadFirmware));
                    uploadResponse = ser.Deserialize(dataStream) as uploadFirmware;
                }
            }
            catch (Exception)
            {
                uploadResponse.status = COMMERROR.ToString();
            }

            if (!HandleErrors(uploadResponse.status, ref newState, ref message))
            {
                CancelFirmwareUpdate();
            }

            this.State = newState;
            this.UpdateStatusMessage = message;
        }

        /// <summary>
        /// Same guard and address-list reset as QueryFirmwareVersion, but for progress polling.
        /// </summary>
        public void QueryUpdateProgress()
        {
            if (currentlyQueryingFWProgress)
            {
                return;
            }

            refreshURIList();

            QueryUpdateProgress(CurrentUri);
        }

        /// <summary>
        /// Issues a GET of the address plus "/firmware"; DownloadUpdateProgressCompleted handles
        /// the reply.
        /// </summary>
        public void QueryUpdateProgress(Uri targetUri)
        {
            try
            {
                WebClient client = new WebClient();
                client.DownloadStringCompleted += DownloadUpdateProgressCompleted;
                currentlyQueryingFWProgress = true;
                client.DownloadStringAsync(new Uri(targetUri.AbsoluteUri + @"/firmware"));
            }
            catch (Exception)
            {
                this.UpdateStatusMessage = Resources.StringLibrary.UpdateFailed 
                    + "\n\n" + Resources.StringLibrary.kErrorFirmwareCouldntUpdate;
                this.State = FirmwareState.Error;
            }
        }

        /// <summary>
        /// Defaults to UpdateInProgress. "rebooting" switches to Rebooting and starts the reboot
        /// clock; "normalOperation" switches to Ready and tells the host. Any other state string
        /// keeps polling, and a nonzero status still goes to Error through HandleErrors below.
        /// </summary>
        private void DownloadUpdateProgressCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            currentlyQueryingFWProgress = false;
            XmlSerializer ser = new XmlSerializer(typeof(firmwareUpdateState));
            FirmwareState newState = FirmwareState.UpdateInProgress;
            string message = Resources.StringLibrary.ProgressMessage;

            if (e.Error == null)
            {
                try
                {
                    this.FirmwareUpdateState =
                    ser.Deserialize(new StringReader(e.Result)) as firmwareUpdateState;

                    if (this.FirmwareUpdateState.state == "rebooting")
                    {
                        newState = FirmwareState.Rebooting;
                        message = Resources.StringLibrary.UpdateSuccessful;
                        // Reset on every "rebooting" reply, so the 75-second limit counts from the
                        // latest one.
                        rebootStartTime = DateTime.Now;
                    }

                    if (this.FirmwareUpdateState.state == "normalOperation")
                    {
                        newState = FirmwareState.Ready;
                        message = Resources.StringLibrary.UpdateSuccessful;

                        //Due to a race condition in capi, we need to delay telling the device to be redetected until 
                        //We are back in normal operation.
                        try
                        {
                            if (ExternalHostApp.Current.IsHostedOutsideWIF)
                            {
                                ExternalHostApp.Current.External.Invoke("OnFirmwareRebootComplete");
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            // For Silverlight host application before MAX 2012 SP1, the exception is not handled.
                            // Catch it here.
                        }
                    }

                    // Adopts the address that answered as current, as the version query does.
                    if (uriListOffset < targetHostUris.Count 
                        && CurrentUri != targetHostUris[uriListOffset])
                    {
                        CurrentUri = targetHostUris[uriListOffset];
                    }

                }
                catch (Exception)
                {
                    // While the device reboots, an unreadable reply is expected; returning leaves
                    // state and message unchanged, and the next tick polls again.
                    if (State == FirmwareState.Rebooting || State == FirmwareState.Ready)
                    {
                        return;
                    }
                    FirmwareUpdateState.status = COMMERROR.ToString();
                }
            }
            else
            {
                // While Rebooting or Ready, a failed request does not trigger failover or an
                // error, so an offline rebooting device is not reported as failed.
                if (State == FirmwareState.Rebooting || State == FirmwareState.Ready)
                {
                    return;
                }

                if (uriListOffset + 1 < targetHostUris.Count)
                {
                    uriListOffset++;
                    QueryUpdateProgress(targetHostUris[uriListOffset]);
                    return;
                }
                else
                {
                    FirmwareUpdateState.status = COMMERROR.ToString();
                }
            }
            // On status 0, newState and message keep the values chosen above.
            HandleErrors(FirmwareUpdateState.status, ref newState, ref message);

            this.UpdateStatusMessage = message;
            this.State = newState;
        }

        /// <summary>
        /// Returns true for status 0 and leaves both ref values untouched. For any other code, sets
        /// Error and a message made of the failure text, a blank line and the text for that code;
        /// for example, "-1" gives the failure text followed by the communication-error text.
        /// </summary>
        private bool HandleErrors(string resultStatus, ref FirmwareState nextState, ref string errorString)
        {
            if (Int32.Parse(resultStatus) == 0)
            {
                return true;
            }
            nextState = FirmwareState.Error;
            errorString = Resources.StringLibrary.UpdateFailed + "\n\n" +
                    FirmwareErrors.GetStringFromCode(Int32.Parse(resultStatus));
            return false;
        }

        /// <summary>
        /// Only UpdateInProgress, Error and Rebooting lead to any action. In Error, the version
        /// query runs only when the clock's second is a multiple of 5, about every fifth tick. In
        /// Rebooting, polling continues until 75 seconds after the last "rebooting" reply; a reboot
        /// seen at 0 s is given up at 75 s, and State then becomes Ready.
        /// </summary>
        private void UpdateProgressTimerTick(object sender, EventArgs args)
        {
            if (this.State == FirmwareState.UpdateInProgress)
            {
                QueryUpdateProgress();
                return;
            }

            if (this.State == FirmwareState.Error)
            {
                if ((DateTime.Now.Second % 5) == 0)
                {
                    QueryFirmwareVersion();
                    return;
                }
            }

            if (this.State == FirmwareState.Rebooting)
            {
                if (rebootStartTime + TimeSpan.FromSeconds(75) < DateTime.Now)
                {
                    this.State = FirmwareModel.FirmwareState.Ready;
                    return;
                }
                QueryUpdateProgress();
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Only the value "true" counts, in any letter case, so "?simulated=TRUE" enables
        /// simulation while "?simulated=1" or a missing key does not.
        /// </summary>
        private void SetIfTheDeviceIsSimulated()
        {
            const string SIMULATED_QUERY_STR_KEY = "simulated";
            if (HtmlPage.Document.QueryString.ContainsKey(SIMULATED_QUERY_STR_KEY))
            {
                if (HtmlPage.Document.QueryString[SIMULATED_QUERY_STR_KEY].ToLower() == "true")
                {
                    IsSimulated = true;
                }
                else
                {
                    IsSimulated = false;
                }
            }
            else
            {
                IsSimulated = false;
            }
        }
        #endregion
    }
}
