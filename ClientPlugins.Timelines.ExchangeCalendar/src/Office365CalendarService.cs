/*
 * Fetches calendar events for a time window from the Office 365 calendar endpoint. Before each
 * request it makes sure the shared credentials hold a token valid for at least another minute.
 * When the token is stale, it authenticates or refreshes through the authentication object. If a
 * timeline was passed, it then copies the credentials' token data onto that timeline and saves it,
 * keeping the timestamp returned by the save.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// Office 365 service API.
	/// </summary>
	public class Office365CalendarService
	{
		readonly Office365Authentication _authentication;
		readonly Office365Credentials _credentials;
		readonly TimelinesMessageClient _timelinesMessageClient;

		/// <summary>
		/// The calendar service's address; the OFFICE365_CALENDAR_URL environment variable points it
		/// elsewhere, such as a stand-in on this machine.
		/// </summary>
		static string CalendarApiAddress => Environment.GetEnvironmentVariable("OFFICE365_CALENDAR_URL") ?? "https://outlook.office.com/api/v2.0";

		/// <summary>
		/// Creates new Office 365 service for a specific authentication and token data.
		/// </summary>
		public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
		{
			_credentials = globCredentials;
			_timelinesMessageClient = timelinesMessageClient;
			_authentication = authentication;
		}

		/// <summary>
		/// Gets a list of calendar items.
		/// </summary>
		public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
		{
			await EnsureAuthenticationAsync(timeline).ConfigureAwait(false);
			var authHeader = new AuthenticationHeaderValue("Bearer", _credentials.AccessToken);
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			client.DefaultRequestHeaders.Authorization = authHeader;
			// Asks the service to return event times in UTC; the `s` format writes the bounds as
			// yyyy-MM-ddTHH:mm:ss with no zone, and at most 5000 items are requested.
			client.DefaultRequestHeaders.Add("prefer", "outlook.timezone=\"UTC\"");
			using HttpResponseMessage response = await client.GetAsync($"{CalendarApiAddress}/me/calendarview?startdatetime={from:s}&enddatetime={to:s}&$top=5000").ConfigureAwait(false);
			var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			// The body is read before the status check so that a failure message can include the
			// server's reply.
			if ( !response.IsSuccessStatusCode )
			{
				throw new Exception($"GetCalendarItems: got status {response.StatusCode} on request: {content}");
			}

			// The events are taken from the top-level "value" array of the reply.
			return JsonConvert.DeserializeObject<Office365CalendarItem[]>(JToken.Parse(content)["value"].ToString(), JsonSettings.Default);
		}

		async Task EnsureAuthenticationAsync(ExchangeCalendarTimeline timeline)
		{
			// A token expiring within the next minute counts as expired: at 09:59:45 UTC, a token
			// valid until 10:00:30 is renewed.
			var now = DateTime.UtcNow + TimeSpan.FromMinutes(1);
			if ( _credentials.ValidUntilUtc < now )
			{
				// With no token yet, a full authentication runs; otherwise the existing token is
				// refreshed.
				if ( _credentials.AccessToken == null )
				{
					await _authentication.AuthenticateAsync().ConfigureAwait(false);
				}
				else
				{
					await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
				}
				// Only renewed token data is written to the timeline.
				if ( timeline != null )
				{
					UpdateTimeline(timeline);
				}
			}
		}

		void UpdateTimeline(ExchangeCalendarTimeline timeline)
		{
			timeline.AccessToken = _credentials.AccessToken;
			timeline.ValidUntilUtc = _credentials.ValidUntilUtc.FormatIso8601();
			// The token cache bytes are stored as one int per byte.
			timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(a => (int)a).ToArray();
			timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
			// This blocks until the save finishes, then adopts the saved timeline's timestamp.
			var savedData = _timelinesMessageClient.SaveTimeline(timeline).Result;
			timeline.Timestamp = savedData.Timestamp;
		}
	}
}
