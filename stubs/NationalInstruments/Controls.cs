// Stand-in for the configuration host's libraries NationalInstruments.Config.Controls,
// .Config.ObjectModel and NationalInstruments.DynamicNavigation.
using System.Globalization;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace NationalInstruments.Config.Controls
{
    public class ExpandableContentControl : ContentControl { }
}

namespace NationalInstruments.Config.ObjectModel
{
    public interface ILocalizationSource
    {
        CultureInfo Culture { get; }

        ResourceManager ResourceManager { get; }
    }
}

namespace NationalInstruments.DynamicNavigation
{
    /// <summary>A page that a navigating host opens.</summary>
    public class DynamicPage : UserControl
    {
        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}
