using System.Linq;
using NationalInstruments.Config.FirmwareUpdater.Resources;

namespace NationalInstruments.Config.FirmwareUpdater
{
    /// <summary>
    /// error codes for when firmware updating that are returned in the XML.
    /// </summary>
    public static class FirmwareErrors
    {
        /// <summary>
        /// The numeric values are the codes returned in the XML and must match them exactly.
        /// Renumbering or reordering a member would change which message a device error shows.
        /// </summary>
        public enum ErrorCodes
        {
            /// <summary>
            /// The firmware management state machine is not in a "WaitingForFW" state, so nothing happens.
            /// </summary>
            kErrorFirmwareRequiresUpgrade = -201340,
            /// <summary>
            /// The firmware file failed to download and no firmware is staged
            /// </summary>
            kErrorFirmwareFailedToDownload = -201263,
            /// <summary>
            /// The firmware file is too old to be used with the current firmware management version. Upgrade the firmware management tools first.
            /// </summary>
            kErrorFirmwareIsTooOld = -201168,
            /// <summary>
            /// The download and/or installation of new firmware failed. The device may be unusable.
            /// </summary>
            kErrorFirmwareCouldntUpdate = -201167,
            /// <summary>
            /// Firmware Update Error -201166—The firmware is corrupt
            /// </summary>
            kErrorFirmwareIsCorrupt = -201166,
            /// <summary>
            /// The firmware file is too new to be used with the current firmware management version.
            /// </summary>
            kErrorFirmwareTooNew = -201165,
            /// <summary>
            /// the firmware couldn't be downloaded, the table is damaged
            /// </summary>
            kErrorCouldNotDownloadFirmwareHWDamaged = -200962,
            /// <summary>
            /// The firmware was not downloaded. Either the resources are missing or the model does not exist.
            /// </summary>
            kErrorCouldNotDownloadFirmwareFileMissingOrDamaged = -200961,
            /// <summary>
            /// Invalid State Transition – the method wasn't called at the correct time.
            /// </summary>
            kInvalidStateTransition = -52017,
            /// <summary>
            /// the buffer is too small to accommodate the amount of data you're trying to get in it.
            /// </summary>
            kBufferTooSmall = -52019,
            /// <summary>
            /// the parameter is invalid or missing.
            /// </summary>
            kInvalidParameter = -52005,
            /// <summary>
            /// This means an invalid firmware file was uploaded. This error code is set when we upload a .bin file that has the correct header but has the wrong product number. The component files (in the driver installer) can contain multiple product files so this can happen if we try to upload the right version of firmware but to the wrong model.
            /// </summary>
            kErrorIncorrectFirmwareFileUploaded = -201419,
            /// <summary>
            /// This means an invalid firmware file was uploaded. This error code is set when we upload a .bin file that has an invalid header.
            /// </summary>
            kErrorInvalidFirmwareFileUploaded = -201418,
            /// <summary>
            /// Common Communication Error returned from the server when it can't get it's data.
            /// </summary>
            communicationError = -1
        }

        /// <summary>
        /// converts the error code to a usable string.
        /// </summary>
        /// <param name="errorCode">Error code received from the server</param>
        /// <returns>string to display to the user.</returns>
        public static string GetStringFromCode(int errorCode)
        {
            // Each case casts the enum member back to int because the server sends raw integers.
            // The enum values are negative and need not be contiguous, so the switch matches exact
            // values only.
            switch (errorCode)
            {
                // Not every code has its own text. A code missing from this list, including any
                // new one the device adds, falls through to the generic unknown-error string
                // instead of throwing.
                case (int)ErrorCodes.kErrorFirmwareRequiresUpgrade:
                    return StringLibrary.kErrorFirmwareRequiresUpgrade;
                case (int)ErrorCodes.kErrorFirmwareFailedToDownload:
                    return StringLibrary.kErrorFirmwareFailedToDownload;
                case (int)ErrorCodes.kErrorFirmwareIsTooOld:
                    return StringLibrary.kErrorFirmwareIsTooOld;
                case (int)ErrorCodes.kErrorFirmwareCouldntUpdate:
                    return StringLibrary.kErrorFirmwareCouldntUpdate;
                case (int)ErrorCodes.kErrorFirmwareIsCorrupt:
                    return StringLibrary.kErrorFirmwareIsCorrupt;
                case (int)ErrorCodes.kErrorFirmwareTooNew:
                    return StringLibrary.kErrorFirmwareTooNew;
                case (int)ErrorCodes.kErrorCouldNotDownloadFirmwareHWDamaged:
                    return StringLibrary.kErrorCouldNotDownloadFirmwareHWDamaged;
                case (int)ErrorCodes.kErrorCouldNotDownloadFirmwareFileMissingOrDamaged:
                    return StringLibrary.kErrorCouldNotDownloadFirmwareFileMissingOrDamaged;
                case (int)ErrorCodes.kInvalidStateTransition:
                    return StringLibrary.kInvalidStateTransition;
                case (int)ErrorCodes.kBufferTooSmall:
                    return StringLibrary.kBufferTooSmall;
                case (int)ErrorCodes.kInvalidParameter:
                    return StringLibrary.kInvalidParameter;
                case (int)ErrorCodes.kErrorIncorrectFirmwareFileUploaded:
                    return StringLibrary.kErrorIncorrectFirmwareFileUploaded;
                case (int)ErrorCodes.kErrorInvalidFirmwareFileUploaded:
                    return StringLibrary.kErrorInvalidFirmwareFileUploaded;
                // -1 is not a device firmware code. It marks a failed exchange with the server, so
                // it gets the communication-failure text rather than a firmware message.
                case (int)ErrorCodes.communicationError:
                    return StringLibrary.CommunicationFailedMessage;
                // Any other value, including 0, lands here. Callers should not pass 0 to mean
                // success and expect an empty string back.
                default:
                    return StringLibrary.UnknownError;
            }
        }
    }
}
