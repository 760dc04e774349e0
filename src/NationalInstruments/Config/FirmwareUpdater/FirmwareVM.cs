using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using NationalInstruments.Config.FirmwareUpdater.Dialogs;
using NationalInstruments.Config.FirmwareUpdater.Models;
using NationalInstruments.Config.FirmwareUpdater.StoryboardMgr;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.MAX;

namespace NationalInstruments.Config.FirmwareUpdater
{
    public class FirmwareVM : DependencyObject, INotifyPropertyChanged
    {
        private readonly FirmwareModel FWModel;
        private bool browseButtonEnabled;
        private bool updateFirmwareButtonEnabled;

        //passed to confirm dlg
        private ConfirmationDialog confirmDlg;
        private FirmwareModel.FirmwareState updateState;
        private string firmwareVersion = StringLibrary.LoadingFirmware;
        private string firmwareFinishedMessage = string.Empty;
        private UpdateProgress firmwareUpdateProgress;
        private FileInfo firmwareFile;
        private string errorMessage;
        private string confirmmessage;
        private string progressMessage = StringLibrary.ProgressMessage;
        private bool isIndeterminate;
        private Visibility updateFirmwareVisibility;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events


        #region Public Properties

        public Visibility UpdateFirmwareVisibility
        {
            get
            {
                return updateFirmwareVisibility;
            }

            set
            {
                updateFirmwareVisibility = value;
                OnPropertyChanged("UpdateFirmwareVisibility");
                OnPropertyChanged("PermissionTextVisibility");
            }
        }

        public Visibility PermissionTextVisibility
        {
            get
            {
                if(updateFirmwareVisibility == Visibility.Collapsed)
                {
                    return Visibility.Visible;
                }
                
                return Visibility.Collapsed;                
            }
        }

        /// <summary>
        /// Are we allowed to browse for files?
        /// </summary>
        public bool BrowseButtonEnabled
        {
            get { return browseButtonEnabled; }
            set { browseButtonEnabled = value; OnPropertyChanged("BrowseButtonEnabled"); }
        }

        /// <summary>
        /// Are we allowed to update the firmware? This just enables/disables the button - it does not check permissions,
        /// and is based on the firmware model's status.
        /// </summary>
        public bool UpdateFirmwareButtonEnabled
        {
            get { return updateFirmwareButtonEnabled; }
            set { updateFirmwareButtonEnabled = value; OnPropertyChanged("UpdateFirmwareButtonEnabled"); }
        }


        /// <summary>
        /// Dialog  of confirmation boxes we currently have open.
        /// </summary>
        public ConfirmationDialog ConfirmDlg
        {
            get { return confirmDlg; }
        }

        /// <summary>
        /// current state of the firmware update model.
        /// </summary>
        public FirmwareModel.FirmwareState UpdateState
        {
            get { return updateState; }
            set
            {
                updateState = value;
                // Returning to Ready resets the progress to "Complete" with 0 of 0, so the bar from
                // the last upload does not linger.
                if (value == FirmwareModel.FirmwareState.Ready)
                {
                    FWUpdateProgress = new UpdateProgress("Complete", 0, 0);
                }

                // This runs on every state change so that a stale error clears once the model
                // reports no connection error. A non-empty error also replaces the version with
                // "Unknown".
                DisplayOrClearError(FWModel.ConnectionErrorMessage);

                // These enable flags are recomputed after updateState is stored, because each one
                // reads the field.
                BrowseButtonEnabled = BrowseCommandCanExecute();
                UpdateFirmwareButtonEnabled = FWUpdateCommandCanExecute();
                IsIndeterminate = ProgressbarIsIndeterminate();
                OnPropertyChanged("UpdateState");

                // Visibility is re-evaluated here because leaving the Error state can withdraw the
                // temporary permission granted in GetUserHasWritePermission.
                if(GetUserHasWritePermission())
                {
                    UpdateFirmwareVisibility = Visibility.Visible;
                }
                else
                {
                    UpdateFirmwareVisibility = Visibility.Collapsed;
                }
            }
        }

        public UpdateProgress FWUpdateProgress
        {
            get { return firmwareUpdateProgress; }
            set { firmwareUpdateProgress = value; OnPropertyChanged("FWUpdateProgress"); }
        }


        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }
            // Leaving the loading placeholder is what first allows the update button. The
            // permission result also changes at that moment, so both are recomputed.
            set
            {
                firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
                // we are not able to check version till we set firmware state information when
                // we receive it from FirmwareModel.

                UpdateFirmwareButtonEnabled = FWUpdateCommandCanExecute();

                if (GetUserHasWritePermission())
                {
                    UpdateFirmwareVisibility = Visibility.Visible;
                }
                else
                {
                    UpdateFirmwareVisibility = Visibility.Collapsed;
                }
            }
        }


        public FileInfo FirmwareFile
        {
            get { return firmwareFile; }
            set
            {
                firmwareFile = value;
                OnPropertyChanged("FirmwareFile");
                UpdateFirmwareButtonEnabled = FWUpdateCommandCanExecute();
            }
        }


        /// <summary>
        /// Error message for when the front panel tells us it's been damaged so we don't take any user interaction
        /// Expected to be empty if there are no errors.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; OnPropertyChanged("ErrorMessage"); }
        }

        /// <summary>
        /// legacy value for a confirmation message.
        /// </summary>
        public string ConfirmMessage
        {
            get { return confirmmessage; }
            set { confirmmessage = value; OnPropertyChanged("ConfirmMessage"); }
        }


        public string ProgressMessage
        {
            get { return progressMessage; }
            set { progressMessage = value; OnPropertyChanged("ProgressMessage"); }
        }

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set { isIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }
        #endregion Public Properties


        #region Constructors
        /// <summary>
        /// The dialog is created once and reused. Its Closed handler starts the upload, and the VM
        /// is its DataContext so it can bind to ConfirmMessage and FirmwareFile.
        /// </summary>
        public FirmwareVM(FirmwareModel fwM)
        {
            confirmDlg = new ConfirmationDialog();
            confirmDlg.DataContext = this;
            confirmDlg.Closed += new EventHandler(ConfirmDlg_Closed);
            FWModel = fwM;
            FWModel.PropertyChanged += new PropertyChangedEventHandler(FirmwareModel_PropertyChanged);

            // The query starts before the permissions handler is hooked and before the initial
            // visibility is set. Model events that arrive early still go through the Dispatcher.
            FWModel.StartQuery();

            ExternalHostApp.Current.Authenticator.PermissionsChanged += new MaxPermissionsChangedEventHandler(Authenticator_PermissionsChanged);

            // Check different combinations that may occur when checking update firmware visibility
            // If simulated, always give permissions
            if(GetUserHasWritePermission())
            {
                UpdateFirmwareVisibility = Visibility.Visible;
            }
            else
            {
                UpdateFirmwareVisibility = Visibility.Collapsed;
            }    
        }

        #endregion Constructors


        #region Methods


        /// <summary>
        /// Listeners to changes in the model for firmware management.
        /// </summary>
        /// <param name="sender">firmwaremodel</param>
        /// <param name="e">arguments</param>
        void FirmwareModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model may raise these events off the UI thread. Each property that drives
            // bindings is marshalled through the Dispatcher.
            switch (e.PropertyName)
            {
                case "State":
                    Dispatcher.BeginInvoke(() =>
                    {
                        UpdateState = FWModel.State;
                    });
                    break;
                case "UpdateProgress":
                    if (FWModel.FirmwareUpdateState.progress != null)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            // Progress arrives as strings and is parsed here. A non-numeric value
                            // throws inside the dispatched call.
                            FWUpdateProgress = new UpdateProgress(FWModel.FirmwareUpdateState.state, int.Parse(FWModel.FirmwareUpdateState.progress.@byte), int.Parse(FWModel.FirmwareUpdateState.progress.of));
                        });
                    }
                    else if (FWModel.FirmwareUpdateState.state == "rebooting")
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            FWUpdateProgress = new UpdateProgress(FWModel.FirmwareUpdateState.state, 0, 0);
                        });
                    }

                  
                    // The version is read now and set through the Dispatcher, as the other
                    // updates are. Its setter raises binding notifications and reads permissions.
                    if(FWModel.FirmwareUpdateState.version != null)
                    {
                        string version = FWModel.FirmwareUpdateState.version.version;
                        Dispatcher.BeginInvoke(() =>
                        {
                            FirmwareVersion = version;
                        });
                    }
                    break;
                case "UpdateStatusMessage":
                    Dispatcher.BeginInvoke(() =>
                        {
                            this.ProgressMessage = FWModel.UpdateStatusMessage;
                        });
                    break;
                default:
                    break;
            }
        }





        /// <summary>
        /// Checks if we are in a state to allow FW updates
        /// </summary>
        /// <returns>true if a firmware update can be started</returns>
        private bool FWUpdateCommandCanExecute()
        {
            // can update when we have a file and the model is not updating
            return (FirmwareFile != null) && (updateState == FirmwareModel.FirmwareState.Ready) && (FirmwareVersion != StringLibrary.LoadingFirmware);
        }



        /// <summary>
        /// Checks if we are in a state to allow user to browse for files
        /// </summary>
        /// <returns></returns>
        private bool BrowseCommandCanExecute()
        {
            // A simulated device never allows browsing, so no file can be chosen and the update
            // button stays disabled too.
            return (updateState == FirmwareModel.FirmwareState.Ready) && !FWModel.IsSimulated;
        }

        private bool ProgressbarIsIndeterminate()
        {
            return UpdateState == FirmwareModel.FirmwareState.Rebooting
                    || UpdateState == FirmwareModel.FirmwareState.Uploading
                    || UpdateState == FirmwareModel.FirmwareState.WaitingForFWUpload;
        }


        /// <summary>
        /// When a known error code is received from the front panel, we display it. When no error code has been received
        /// we clear any error text (because if firmware update failed, no text is displayed due to state machine problems)
        /// </summary>
        /// <param name="message">error message, expected to be "" if there are no errors.</param>
        private void DisplayOrClearError(string message)
        {
            ErrorMessage = message;
            // Null and empty both count as "no error" and collapse the error panel.
            if (!string.IsNullOrEmpty(message))
            {
                FirmwareVersion = StringLibrary.Unknown;
                StoryboardManager.PlayStoryboard("ExpandStory");
            }
            else
            {
                StoryboardManager.PlayStoryboard("CollapseStory");
            }
        }




        /// <summary>
        /// Only an explicit OK starts the upload. A cancel or a null DialogResult leaves the state
        /// unchanged.
        /// </summary>
        private void ConfirmDlg_Closed(object sender, EventArgs e)
        {
            // if we uploaded firmware.
            if (confirmDlg.DialogResult == true)
            {
                // The state is set to WaitingForFWUpload before the request is made. That disables
                // browse and update at once, so a second upload cannot be started while the model
                // works.
                UpdateState = FirmwareModel.FirmwareState.WaitingForFWUpload;
                IsIndeterminate = true;
                ProgressMessage = StringLibrary.ProgressMessage;
                FWUpdateProgress = new UpdateProgress("Uploading", 0, 0);
                FWModel.RequestFirmwareUpdate(FirmwareFile);
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The authenticator may raise this off the UI thread. The permission is read here, but the
        /// bound property is only set through the Dispatcher.
        /// </summary>
        private void Authenticator_PermissionsChanged(object sender, MaxPermissionsChangedEventArgs args)
        {
            if(GetUserHasWritePermission())
            {
                Dispatcher.BeginInvoke(() =>
                    {
                        UpdateFirmwareVisibility = Visibility.Visible;
                    });
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                    {
                        UpdateFirmwareVisibility = Visibility.Collapsed;
                    });
            }
        }

        /// <summary>
        /// This gives true while the version is still loading, when the model is simulated, or when
        /// the model is in the Error state. In those cases the update action stays visible and the
        /// permission text stays hidden whatever the user's real rights. Only otherwise is the host
        /// authenticator asked for "firmwareupdate".
        /// </summary>
        private bool GetUserHasWritePermission()
        {
            // Special instances for where we want to hide permissions for firmware update even if the
            // user has less than write permission.
             if (FWModel.IsSimulated || firmwareVersion == StringLibrary.LoadingFirmware || FWModel.State == FirmwareModel.FirmwareState.Error)
             {
                 return true;
             }
             return ExternalHostApp.Current.Authenticator.HasPermission("firmwareupdate");   
        }   
        #endregion Methods

    }
}
