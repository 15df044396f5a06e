/*
 * Holds one calendar's id, summary, description and colour brush for the wizard's list, and raises
 * PropertyChanged only for IsChecked, and only when its value actually changes.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	/// <summary>
	/// One calendar of the account's calendar list, as the wizard shows it for ticking.
	/// </summary>
	public class GoogleCalendarListItem : INotifyPropertyChanged
	{
		private bool _isChecked;

		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				if (_isChecked == value) return;
				_isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}

		public string Id { get; set; }

		public string Summary { get; set; }

		public string Description { get; set; }

		public Brush BackgroundColor { get; set; }

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
		/// check, even with no subscribers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
	}
}
