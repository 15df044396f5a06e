using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	public class GoogleCalendarTests
	{
		/// <summary>
		/// All-day events carry a "date" and timed events a "dateTime"; the timed values here end
		/// in Z.
		/// </summary>
		private static JObject Event(string id, string summary, string start, string end, bool allDay = false) => new()
		{
			["id"] = id,
			["summary"] = summary,
			["start"] = new JObject { [allDay ? "date" : "dateTime"] = start },
			["end"] = new JObject { [allDay ? "date" : "dateTime"] = end },
		};

		private static JObject Calendar(string id, string colorId, params JObject[] events) => new()
		{
			["id"] = id,
			["summary"] = id + " calendar",
			["colorId"] = colorId,
			["backgroundColor"] = "#000000",
			["events"] = new JArray(events),
		};

		/// <summary>
		/// Starts the stand-in and stores a token for the timeline's key, as the sign-in would.
		/// </summary>
		private static TestHost Start()
		{
			var test = new TestHost();
			test.StartCalendarServer(new JObject
			{
				["accessToken"] = "google-token",
				["google"] = new JObject
				{
					["colors"] = new JObject { ["1"] = new JObject { ["background"] = "#a4bdfc" }, ["2"] = new JObject { ["background"] = "#7ae7bf" } },
					["calendars"] = new JArray(
						Calendar("work", "1",
							Event("w1", "Review", "2026-12-14T10:00:00Z", "2026-12-14T11:00:00Z"),
							Event("w2", "Late call", "2026-12-14T23:30:00Z", "2026-12-15T00:30:00Z")),
						Calendar("home", "2",
							Event("h1", "Holiday", "2026-12-15", "2026-12-16", true)),
						Calendar("other", "1",
							Event("o1", "Hidden", "2026-12-14T12:00:00Z", "2026-12-14T13:00:00Z"))),
				},
			});
			// The token file's name ends in "-test-key", the key that Timeline passes; expires_in
			// is 3153600000 seconds, 3153600000 / 31536000 = 100 years, measured from IssuedUtc
			// set to now.
			var content = Directory.CreateDirectory(Path.Combine(test.DataDir, "Plugins", "ClientPlugins.Timelines.GoogleCalendar", "Content")).FullName;
			File.WriteAllText(Path.Combine(content, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-test-key"),
				new JObject { ["access_token"] = "google-token", ["token_type"] = "Bearer", ["expires_in"] = 3153600000L, ["IssuedUtc"] = DateTime.UtcNow }.ToString());
			return test;
		}

		private static Timeline Timeline(TestHost test) =>
			test.Timeline("ManicTime/GoogleCalendar", new JObject { ["CalendarsToShow"] = new JArray("work", "home") }, "test-key");

		[Fact]
		public void DayGivesEachTickedCalendarsEventsUnderItsOwnGroupClippedToTheDay()
		{
			using var test = Start();
			var timeline = Timeline(test);

			var (result, error) = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 14))[timeline];

			Assert.Null(error);
			// Only work's events fall on the 14th: other's Hidden is not ticked in
			// CalendarsToShow, and the group takes "work calendar" with 0xa4bdfc from colour entry
			// "1" rather than the black backgroundColor; Late call ends at midnight.
			Assert.Equal(new[]
			{
				("work calendar", 0xa4bdfc, "Review", new DateTime(2026, 12, 14, 10, 0, 0), new DateTime(2026, 12, 14, 11, 0, 0)),
				("work calendar", 0xa4bdfc, "Late call", new DateTime(2026, 12, 14, 23, 30, 0), new DateTime(2026, 12, 15)),
			}, result!.Activities.Select(x => (x.Group.DisplayName, x.Group.Color, x.DisplayName, x.StartTime, x.EndTime)));
		}

		[Fact]
		public void AllDayEventKeptOnTheDayItCoversOnly()
		{
			using var test = Start();
			var timeline = Timeline(test);

			var day = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 15))[timeline].Result!.Activities;
			var dayAfter = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 16))[timeline].Result!.Activities;

			var holiday = Assert.Single(day, x => x.DisplayName == "Holiday");
			// Holiday comes from home, whose colorId "2" gives 0x7ae7bf, and is inactive as an
			// all-day event.
			Assert.Equal(("home calendar", 0x7ae7bf, false), (holiday.Group.DisplayName, holiday.Group.Color, holiday.IsActive));
			Assert.Equal((new DateTime(2026, 12, 15), new DateTime(2026, 12, 16)), (holiday.StartTime, holiday.EndTime));
			// Its end date of the 16th is not part of the event, so the 16th is empty.
			Assert.Empty(dayAfter);
		}

		[Fact]
		public void EditingTimelineWhoseTokenIsRefusedShowsTheError()
		{
			using var test = Start();
			var content = Path.Combine(test.DataDir, "Plugins", "ClientPlugins.Timelines.GoogleCalendar", "Content");
			File.WriteAllText(Path.Combine(content, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-stale-key"),
				new JObject { ["access_token"] = "revoked-token", ["token_type"] = "Bearer", ["expires_in"] = 3153600000L, ["IssuedUtc"] = DateTime.UtcNow }.ToString());
			// The wizard comes from the registry's factory and is set to edit a timeline keyed
			// "stale-key", so it connects with the revoked token.
			var wizard = (AddGoogleCalendarTimelineViewModel)test.Host.Registry.AddTimelineViewModelFactories["ManicTime/GoogleCalendar"]();
			wizard.State = new TimelineEditorWizardState { EditedTimeline = test.Timeline("ManicTime/GoogleCalendar", new JObject(), "stale-key") };

			// The connection result is expected to arrive in the background, so the test polls for
			// the error for up to 10 seconds.
			wizard.OnViewLoaded(false);

			var watch = Stopwatch.StartNew();
			while (wizard.Error == null && watch.Elapsed < TimeSpan.FromSeconds(10))
				Thread.Sleep(100);
			Assert.NotNull(wizard.Error);
			Assert.False(wizard.ConnectionSuccessful);
			Assert.False(wizard.CalendarListVisible);
		}

		[Fact]
		public void FetcherReturnsNewerDayFirst()
		{
			using var test = Start();

			var activities = test.Host.Search(Timeline(test), new DateTime(2026, 12, 14), new DateTime(2026, 12, 15)).ToArray();

			// The 15th comes before the 14th; Late call appears twice because it is cut at
			// midnight, and activities[1] is its part on the 15th, starting at midnight.
			Assert.Equal(new[] { "Holiday", "Late call", "Late call", "Review" }, activities.Select(x => x.DisplayName));
			Assert.Equal(new DateTime(2026, 12, 15), activities[1].StartTime);
		}
	}
}
