/*
 * Runs a one-page wizard that signs a user in to Google Calendar, loads their calendar list and
 * saves the ticked calendars into a new or an edited timeline. For a new timeline, OnAuthorize
 * gets a credential under a per-instance key and then fills CalendarList. For an edited one,
 * OnViewLoaded loads the list under the timeline's own key and pre-ticks its saved calendars.
 * CanMoveToNextPage runs UpdateConnectionStatus on the UI dispatcher, and that method builds or
 * updates the timeline and hands it to the wizard state. The credential, Error and the
 * cancellation source are shared across these steps, and ConnectionSuccessful is derived from
 * them.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory factory;
		private readonly GoogleCalendarService calendarService;
		private DelegateCommand authorizeCommand;
		
		public DelegateCommand AuthorizeCommand
		{
			get
			{
				return authorizeCommand;
			}
			private set
			{
				authorizeCommand = value;
			}
		}
		
		private string title;
		public string Title
		{
			get { return title; }
			set
			{
				if (title == value) return;
				title = value;
				base.OnPropertyChanged("Title");
			}
		}
		
		private bool connectionStatusVisible;
		
		public bool ConnectionStatusVisible
		{
			get
			{
				return connectionStatusVisible;
			}
			set
			{
				if (connectionStatusVisible == value) return;
				connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
				// ConnectionSuccessful has no backing field, so listeners are told to read it
				// again whenever this changes.
				OnPropertyChanged("ConnectionSuccessful");
			}
		}
		
		private Exception error;
		
		public Exception Error
		{
			get
			{
				return error;
			}
			set
			{
				if (error == value) return;
				error = value;
				// Each new value is shown to the user at once and re-raises ConnectionSuccessful,
				// which depends on it; assigning the same exception again shows nothing.
				ViewHelper.ShowError(WindowHost, error);
				OnPropertyChanged("ConnectionSuccessful");
			}
		}
		
		private GoogleCalendarListItem[] calendarList;
		
		public GoogleCalendarListItem[] CalendarList
		{
			get
			{
				return calendarList;
			}
			set
			{
				if (calendarList == value) return;
				calendarList = value;
				OnPropertyChanged("CalendarList");
			}
		}
		
		private bool calendarListVisible;
		
		public bool CalendarListVisible
		{
			get
			{
				return calendarListVisible;
			}
			set
			{
				if (calendarListVisible == value) return;
				calendarListVisible = value;
				OnPropertyChanged("CalendarListVisible");
			}
		}
		
		public bool ConnectionSuccessful
		{
			get
			{
				// An edited timeline needs only an absent error, since authorization is disabled
				// for it; a new one also needs the credential from OnAuthorize.
				if (base.State.EditedTimeline != null || credential != null)
					return Error == null;

				return false;
			}
		}
		
		/// <summary>
		/// Passed to GetCredentialsAsync and GetCalendarList for a new timeline, and later set as
		/// its TimelineKey, so the timeline uses the same key as its credential.
		/// </summary>
		private readonly string newTimelineKey = Guid.NewGuid().ToString();
		private Google.Apis.Auth.OAuth2.UserCredential credential;
		private CancellationTokenSource cancellationSource;
		
		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			factory = timelineFactory;
			calendarService = googleCalendarService;
			base.Name = Translation.Current["GoogleCalendarTimeline"];
			Title = Translation.Current["GoogleCalendarTimeline"];
			base.HelpTopic = WebTopics.HelpAddGoogleTimeline;
			AuthorizeCommand = new DelegateCommand(OnAuthorize);
		}
		
		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			bool isNewTimeline = base.State.EditedTimeline == null;
			if (!isNewTimeline)
			{
				Title = string.IsNullOrEmpty(base.State.EditedTimeline.DisplayName) ? Translation.Current["GoogleCalendarTimeline"] : base.State.EditedTimeline.DisplayName;
				try
				{
					await RefreshCalendarListVisibleAsync();
				}
				catch (Exception ex)
				{
					Error = ex;
				}
			}
			// Only a new timeline can be authorized; an edited one lists calendars under its
			// existing key.
			AuthorizeCommand.CanExecute = isNewTimeline;
		}
		
		private async void OnAuthorize()
		{
			try
			{
				IsRefreshing = true;
				// OnCancel acts only while this source is non-null, that is during an
				// authorization; the finally block clears it again.
				cancellationSource = new CancellationTokenSource();
				ShowCancelButton = true;
				await GetConnectionFromUserAsync(cancellationSource.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// A cancellation skips this, so an earlier credential survives a cancelled retry.
				credential = null;
				Error = ex;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				cancellationSource = null;
			}

			// Runs only with a credential, so a failed or cancelled authorization starts no new
			// sign-in and keeps its Error.
			if (credential != null)
				try
				{
					await RefreshCalendarListVisibleAsync();
				}
				catch (Exception ex)
				{
					Error = ex;
				}
			OnPropertyChanged("ConnectionSuccessful");
			ConnectionStatusVisible = true;
		}
		
		private async Task RefreshCalendarListVisibleAsync()
		{
			// Null for a new timeline, which then uses newTimelineKey.
			var googleCalendarTimeline = (GoogleCalendarTimeline)base.State.EditedTimeline;
			CalendarList = await calendarService.GetCalendarList(googleCalendarTimeline == null ? newTimelineKey : googleCalendarTimeline.TimelineKey);

			// With saved ids "a" and "c" and a list of a, b and c, items a and c are ticked and b
			// keeps its state.
			if (googleCalendarTimeline?.CalendarsToShow != null)
				CalendarList.Each(c =>
				{
					if (googleCalendarTimeline.CalendarsToShow.Contains(c.Id))
						c.IsChecked = true;
				});
			CalendarListVisible = true;
		}
		
		private async Task<bool> GetConnectionFromUserAsync(CancellationToken token)
		{
			credential = await calendarService.GetCredentialsAsync(newTimelineKey, token);
			return credential != null;
		}
		
		private bool UpdateConnectionStatus()
		{
			ConnectionStatusVisible = false;

			GoogleCalendarTimeline googleCalendarTimeline;
			if (base.State.EditedTimeline == null)
			{
				// A new timeline cannot be saved before authorization, so CanMoveToNextPage
				// reports false.
				if (credential == null)
					return false;

				googleCalendarTimeline = (GoogleCalendarTimeline)factory.Create(GoogleCalendarPlugin.TimelineTypeName, "");
				googleCalendarTimeline.TimelineKey = newTimelineKey;
				googleCalendarTimeline.SourceAddress = "";
				googleCalendarTimeline.SourceTypeName = GoogleCalendarPlugin.TimelineTypeName;
			}
			else
				googleCalendarTimeline = (GoogleCalendarTimeline)base.State.EditedTimeline;

			googleCalendarTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["GoogleCalendarTimeline"];
			googleCalendarTimeline.UpdateInterval = TimeSpan.FromMinutes(0);
			// A list that failed to load has no ticked calendar.
			var checkedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(item => item.IsChecked).ToArray();
			if (!checkedCalendars.Any())
			{
				// The status was hidden at the start of this method, so it is shown again together
				// with the error.
				Error = new ArgumentException("GoogleCalendarWizardErrorCalendarNeeded");
				ConnectionStatusVisible = true;
				return false;
			}
			// Only the ids are kept; the list items themselves stay in the view model.
			googleCalendarTimeline.CalendarsToShow = checkedCalendars.Select(item => item.Id).ToArray();
			
			if (base.State.EditedTimeline != null)
				base.State.UpdateTimeline(googleCalendarTimeline);
			else 
				base.State.AddTimeline(googleCalendarTimeline);
			return true;
		}
		
		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// There is no further page, so finishing depends on CanMoveToNextPage alone.
			return null;
		}
		
		public override bool IsLastPage
		{
			get
			{
				return true;
			}
		}
		
		public override async Task<bool> CanMoveToNextPage()
		{
			// UpdateConnectionStatus sets bound properties and may show an error dialog, so it
			// runs on the UI thread through the dispatcher, called from a pool task.
			return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(new Func<bool>(UpdateConnectionStatus)));
		}
		
		protected override void OnCancel()
		{
			if (cancellationSource != null)
			{
				cancellationSource.Cancel();
				// Cancel closes the wizard only during a running authorization; at other times
				// nothing happens here.
				base.OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
