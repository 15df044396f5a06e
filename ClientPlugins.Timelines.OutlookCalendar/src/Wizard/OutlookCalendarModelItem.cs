/*
 * Wraps one Outlook calendar folder with a checked flag for the wizard's list. Each property
 * raises PropertyChanged only when its value actually changes, so bound controls stay in step.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class OutlookCalendarModelItem : INotifyPropertyChanged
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

		private OutlookCalendarFolder _outlookCalendarFolder;

		public OutlookCalendarFolder OutlookCalendarFolder
		{
			get
			{
				return _outlookCalendarFolder;
			}
			set
			{
				if (_outlookCalendarFolder == value) return;
				_outlookCalendarFolder = value;
				OnPropertyChanged("OutlookCalendarFolder");
			}
		}


		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Starts with an empty handler, so OnPropertyChanged can raise the event with no null
		/// check.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
	}

}
