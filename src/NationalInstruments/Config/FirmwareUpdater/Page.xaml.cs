/*
 * Code-behind for a navigation page that only loads its XAML markup; navigating to it does nothing
 * further.
 */
using NationalInstruments.Config.FirmwareUpdater.Models;
using NationalInstruments.Config.FirmwareUpdater.StoryboardMgr;
using System.Windows.Browser;

namespace NationalInstruments.Config.FirmwareUpdater
{
	public partial class Page : DynamicNavigation.DynamicPage
	{
		public Page()
		{
			this.InitializeComponent();
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
		}
	}
}
