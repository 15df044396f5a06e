/*
 * Code-behind for the wizard view that adds an Outlook calendar timeline; it only loads its
 * markup.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard {
	public partial class AddOutlookCalendarSourceTimelineView : ViewControl	{
		public AddOutlookCalendarSourceTimelineView() {
			InitializeComponent();
		}
	}
}
