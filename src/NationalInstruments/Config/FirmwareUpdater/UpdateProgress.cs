using System.Windows.Controls;
using NationalInstruments.Config.FirmwareUpdater.Resources;
using NationalInstruments.Config.FirmwareUpdater.Models;
using System;

namespace NationalInstruments.Config.FirmwareUpdater {
    /// <summary>
    /// The class provides the necessary methods to help the GUI display the progress of a 
    /// firmware update operation in progress.
    /// </summary>
    public class UpdateProgress {
        private string state;
        private int at;
        private int of;
        private string statusString;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="state">The current state being queried.</param>
        /// <param name="at">The number of bytes of data that has been written or verified so far.</param>
        /// <param name="of">The total number of bytes of data that is to be written or verified.</param>
        public UpdateProgress(string state, int at, int of) {
            this.state = state;
            this.at = at;
            this.of = of;
            // Matching is case-sensitive, so only "Uploading" is capitalized. Any other state
            // leaves StatusString null.
            switch (State) {
                case "erasing":
                    statusString = StringLibrary.ProgressErasing;
                    break;
                case "writing":
                    statusString = StringLibrary.ProgressWriting;
                    break;
                case "verifying":
                    statusString = StringLibrary.ProgressVerifying;
                    break;
                case "rebooting":
                    statusString = StringLibrary.ProgressRebooting;
                    break;
                case "Uploading":
                    statusString = StringLibrary.ProgressUploading;
                    break;
            }
        }

        /// <summary>
        /// Gets the current state being queried.
        /// </summary>
        public string State {
            get { return state; }
        }

        /// <summary>
        /// Gets the number of bytes of data that has been written or verified so far.
        /// </summary>
        public int At {
            get { return at; }
        }

        /// <summary>
        /// Gets the total number of bytes of data that is to be written or verified.
        /// </summary>
        public int Of {
            get { return of; }
        }

        /// <summary>
        /// Gets the status string of the firmware update operation to be displayed to the user.
        /// </summary>
        public string StatusString {
            get { return statusString; }
        }

        /// <summary>
        /// Returns the percentage of the current state is completed.
        /// </summary>
        public string Percentage { 
            // Worked example: At 512 and Of 2048 give "25%". At 1023 and Of 1024 give 99.90,
            // floored to "99%", so 100% appears only when At reaches Of. Of equal to zero returns
            // empty text rather than the NaN or infinity the double division would produce.
            get { 
                // Symbol "%" is not appended to the end of the string during "rebooting", because 
                // we do not want to display a progress bar with empty text.
                if (State != "rebooting") 
                    return Of == 0 ? "" : Convert.ToString(Math.Floor((double)At / Of * 100)) + "%"; 
                else return "";
            } 
        }
    }
}
