namespace NationalInstruments.Config.FirmwareUpdater.Resources {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class StringLibrary {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal StringLibrary() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NationalInstruments.Config.FirmwareUpdater.Resources.StringLibrary", typeof(StringLibrary).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ButtonUpdateFirmware {
            get {
                return ResourceManager.GetString("ButtonUpdateFirmware", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CommunicationFailedMessage {
            get {
                return ResourceManager.GetString("CommunicationFailedMessage", resourceCulture);
            }
        }
        
        public static string FilePrompt {
            get {
                return ResourceManager.GetString("FilePrompt", resourceCulture);
            }
        }
        
        public static string FileTypeAllFiles {
            get {
                return ResourceManager.GetString("FileTypeAllFiles", resourceCulture);
            }
        }
        
        public static string FileTypeFirmwareFile {
            get {
                return ResourceManager.GetString("FileTypeFirmwareFile", resourceCulture);
            }
        }
        
        public static string FirmwareVersionCaption {
            get {
                return ResourceManager.GetString("FirmwareVersionCaption", resourceCulture);
            }
        }
        
        public static string GeneralGroupCaption {
            get {
                return ResourceManager.GetString("GeneralGroupCaption", resourceCulture);
            }
        }
        
        public static string kBufferTooSmall {
            get {
                return ResourceManager.GetString("kBufferTooSmall", resourceCulture);
            }
        }
        
        public static string kErrorCouldNotDownloadFirmwareFileMissingOrDamaged {
            get {
                return ResourceManager.GetString("kErrorCouldNotDownloadFirmwareFileMissingOrDamaged", resourceCulture);
            }
        }
        
        public static string kErrorCouldNotDownloadFirmwareHWDamaged {
            get {
                return ResourceManager.GetString("kErrorCouldNotDownloadFirmwareHWDamaged", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareCouldntUpdate {
            get {
                return ResourceManager.GetString("kErrorFirmwareCouldntUpdate", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareFailedToDownload {
            get {
                return ResourceManager.GetString("kErrorFirmwareFailedToDownload", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareIsCorrupt {
            get {
                return ResourceManager.GetString("kErrorFirmwareIsCorrupt", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareIsTooOld {
            get {
                return ResourceManager.GetString("kErrorFirmwareIsTooOld", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareRequiresUpgrade {
            get {
                return ResourceManager.GetString("kErrorFirmwareRequiresUpgrade", resourceCulture);
            }
        }
        
        public static string kErrorFirmwareTooNew {
            get {
                return ResourceManager.GetString("kErrorFirmwareTooNew", resourceCulture);
            }
        }
        
        public static string kErrorIncorrectFirmwareFileUploaded {
            get {
                return ResourceManager.GetString("kErrorIncorrectFirmwareFileUploaded", resourceCulture);
            }
        }
        
        public static string kErrorInvalidFirmwareFileUploaded {
            get {
                return ResourceManager.GetString("kErrorInvalidFirmwareFileUploaded", resourceCulture);
            }
        }
        
        public static string kInvalidParameter {
            get {
                return ResourceManager.GetString("kInvalidParameter", resourceCulture);
            }
        }
        
        public static string kInvalidStateTransition {
            get {
                return ResourceManager.GetString("kInvalidStateTransition", resourceCulture);
            }
        }
        
        public static string LinkDownloadFirmware {
            get {
                return ResourceManager.GetString("LinkDownloadFirmware", resourceCulture);
            }
        }
        
        public static string LoadingFirmware {
            get {
                return ResourceManager.GetString("LoadingFirmware", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoPermission {
            get {
                return ResourceManager.GetString("NoPermission", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string PageTitleText {
            get {
                return ResourceManager.GetString("PageTitleText", resourceCulture);
            }
        }
        
        public static string ProgressErasing {
            get {
                return ResourceManager.GetString("ProgressErasing", resourceCulture);
            }
        }
        
        public static string ProgressMessage {
            get {
                return ResourceManager.GetString("ProgressMessage", resourceCulture);
            }
        }
        
        public static string ProgressRebooting {
            get {
                return ResourceManager.GetString("ProgressRebooting", resourceCulture);
            }
        }
        
        public static string ProgressUploading {
            get {
                return ResourceManager.GetString("ProgressUploading", resourceCulture);
            }
        }
        
        public static string ProgressVerifying {
            get {
                return ResourceManager.GetString("ProgressVerifying", resourceCulture);
            }
        }
        
        public static string ProgressWriting {
            get {
                return ResourceManager.GetString("ProgressWriting", resourceCulture);
            }
        }
        
        public static string TextDownloadFirmware {
            get {
                return ResourceManager.GetString("TextDownloadFirmware", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        public static string UpdateConfirm {
            get {
                return ResourceManager.GetString("UpdateConfirm", resourceCulture);
            }
        }
        
        public static string UpdateFailed {
            get {
                return ResourceManager.GetString("UpdateFailed", resourceCulture);
            }
        }
        
        public static string UpdateSuccessful {
            get {
                return ResourceManager.GetString("UpdateSuccessful", resourceCulture);
            }
        }
        
        public static string VersionNotAvailable {
            get {
                return ResourceManager.GetString("VersionNotAvailable", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
