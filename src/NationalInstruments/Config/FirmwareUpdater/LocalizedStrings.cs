using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NationalInstruments.Config.FirmwareUpdater;
using NationalInstruments.Config.ObjectModel;
using System.Xml.Serialization;
using System.Resources;
using System.Globalization;


namespace NationalInstruments.Config.FirmwareUpdater{
    /// <summary>
    /// Represents the collection of all localizable strings used by the firmware updater.
    /// </summary>
	public class LocalizedStrings: ILocalizationSource {

        /// <summary>
        /// One instance is shared by every LocalizedStrings object. The StringLibrary members it
        /// exposes are static, so all copies return the same text.
        /// </summary>
        private static Resources.StringLibrary stringLibrary = new Resources.StringLibrary();

        /// <summary>
        /// Constructor.
        /// </summary>
    	public LocalizedStrings() {
		}

        /// <summary>
        /// A reference to the string library that contains all localizable strings used by the
        /// firmware updater.
        /// </summary>
		public Resources.StringLibrary StringLibrary {
            get { return stringLibrary; }
		}

        /// <summary>
        /// Returns the current culture of the application.
        /// </summary>
        public CultureInfo Culture {
            // This may be null until StringLibrary.Culture is set. Lookups then fall back to the
            // thread's current UI culture.
            get { return Resources.StringLibrary.Culture; }
        }

        /// <summary>
        /// Returns the resource manager for this application.
        /// </summary>
        public ResourceManager ResourceManager {
            get { return Resources.StringLibrary.ResourceManager; }
        }
	}
}
