/*
 * Reads a timeline owner's Google Calendar data through the Calendar v3 API with read-only scope.
 * Each public call first gets an OAuth user credential for the timeline key, which is cached in a
 * file data store, then builds a CalendarService on that credential. When fetching events, the
 * color palette is loaded the first time, the account's calendars are filtered by the requested
 * ids, and each chosen calendar's events in the range are queried one after another. The calendar
 * list is also offered as unchecked list items, each with a brush for its background color.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.Api.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarService
	{
		#region Fields

		/// <summary>
		/// Holds saved tokens under keyPath; passing true makes keyPath a full path rather than a
		/// folder relative to the application data directory.
		/// </summary>
		private readonly FileDataStore _fileDataStore;

		private readonly string _clientSecret;
		private readonly string _clientID;

		/// <summary>
		/// Null until GetColors runs or a caller sets it, and GetCalendarEvents treats null as the
		/// signal to fetch the palette.
		/// </summary>
		private IDictionary<string, ColorDefinition> _calendarColors;
		#endregion

		public IDictionary<string, ColorDefinition> CalendarColors
		{
			get { return _calendarColors; }
			set { _calendarColors = value; }
		}

		public GoogleCalendarService(string keyPath)
		{
			_clientSecret = Texts.GoogleCalendar_Secret;
			_clientID = Texts.GoogleCalendar_ClientID;

			_fileDataStore = new FileDataStore(keyPath, true);
		}


		#region Public

		/// <summary>
		/// Keeps only the calendar part of the palette, keyed by color id, replacing any earlier
		/// value.
		/// </summary>
		public async Task GetColors(string timelineKey)
		{
			UserCredential credential = await GetCredentialsAsync(timelineKey);

			var service = new CalendarService(new BaseClientService.Initializer
			{
				HttpClientInitializer = credential,
				ApplicationName = Texts.GoogleCalendarPlugin_ApplicationName,
			});

			var colors = await service.Colors.Get().ExecuteAsync();

			_calendarColors = colors.Calendar;
		}

		/// <summary>
		/// timelineKey is the user key under which tokens are stored, so each timeline has its own
		/// authorization; without a stored token the broker runs the interactive flow. An
		/// ArgumentException is replaced by a plain Exception carrying a localized message.
		/// </summary>
		public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				var clientSecrets = new ClientSecrets() { ClientId = _clientID, ClientSecret = _clientSecret };

				return await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, new[] { CalendarService.Scope.CalendarReadonly },
					timelineKey, cancellationToken, _fileDataStore).ConfigureAwait(false);
			}
			catch (ArgumentException)
			{
				throw new Exception(Texts.TimelineEditOrNew_AuthorizingGoogleCalendarIptOrUsrFailed);
			}
		}

		public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
		{
			if (CalendarColors == null)
				await GetColors(timelineKey);

			var credential = await GetCredentialsAsync(timelineKey);

			var service = new CalendarService(new BaseClientService.Initializer
			{
				HttpClientInitializer = credential,
				ApplicationName = Texts.GoogleCalendarPlugin_ApplicationName,
			});

			// As with the events below, only the first page of the calendar list is read.
			var calendarList = await service.CalendarList.List().ExecuteAsync();
			// A null calendarIds selects every calendar in the list, and requested ids that are
			// not in the list are skipped without error.
			var calendars = calendarList.Items.Where(a => calendarIds == null || calendarIds.Contains(a.Id));
			var list = new List<CalendarGroup>();
			foreach (var calendar in calendars)
			{
				var googleCalendarEvents = await GetCalendarEvents(service, calendar.Id, from, to);

				list.Add(new CalendarGroup()
				{
					Id = calendar.Id,
					Title = calendar.Summary,
					Color = CalendarColors[calendar.ColorId].Background.ToRgb(),
					CalendarEvents = googleCalendarEvents.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
				});
			}
			return list.ToArray();
		}

		public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
		{
			var calendarRequest = service.Events.List(calendarId);
			calendarRequest.TimeMin = from;
			calendarRequest.TimeMax = to;
			// Expands recurring events into separate instances, so each occurrence inside the
			// range is returned on its own.
			calendarRequest.SingleEvents = true;

			return await calendarRequest.ExecuteAsync();
		}

		public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
		{
			var credential = await GetCredentialsAsync(timelineKey);
			var service = new CalendarService(new BaseClientService.Initializer
			{
				HttpClientInitializer = credential,
				ApplicationName = Texts.GoogleCalendarPlugin_ApplicationName,
			});

			var calendarList = await service.CalendarList.List().ExecuteAsync();

			return calendarList.Items.Select(CreateGoogleCalendarListItem).ToArray();
		}

		private GoogleCalendarListItem CreateGoogleCalendarListItem(CalendarListEntry calendarListEntry)
		{
			return new GoogleCalendarListItem()
			{
				IsChecked = false,
				Summary = calendarListEntry.Summary,
				Id = calendarListEntry.Id,
				Description = calendarListEntry.Description,
				BackgroundColor = new SolidColorBrush(GetColor(calendarListEntry.BackgroundColor.ToArgb()))
			};
		}

		/// <summary>
		/// Splits the packed ARGB int into bytes for the WPF color, for example 0xFF3366CC gives
		/// A=255, R=51, G=102, B=204.
		/// </summary>
		private System.Windows.Media.Color GetColor(int argb)
		{
			var systemColor = System.Drawing.Color.FromArgb(argb);
			return System.Windows.Media.Color.FromArgb(systemColor.A, systemColor.R, systemColor.G, systemColor.B);
		}

		#endregion
	}
}
