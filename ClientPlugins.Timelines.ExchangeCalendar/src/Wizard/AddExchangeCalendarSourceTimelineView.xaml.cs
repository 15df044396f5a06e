using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	/// <summary>
	/// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml.
	/// </summary>
	public partial class AddExchangeCalendarSourceTimelineView : ViewControl
	{
		/// <summary>
		/// Creates a new Get Data From OfficeSource view.
		/// </summary>
		public AddExchangeCalendarSourceTimelineView()
		{
			// Loads the layout from the matching XAML, which declares no child controls.
			InitializeComponent();
		}
	}
}
