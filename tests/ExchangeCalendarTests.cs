using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	public class ExchangeCalendarTests
	{
		private const string TimelineType = "ManicTime/ExchangeCalendar";

		private static JObject Event(string id, string subject, string start, string end, bool isAllDay = false, string location = "", params string[] categories) => new()
		{
			["id"] = id,
			["subject"] = subject,
			["start"] = new JObject { ["dateTime"] = start },
			["end"] = new JObject { ["dateTime"] = end },
			["isAllDay"] = isAllDay,
			["location"] = new JObject { ["displayName"] = location },
			["categories"] = new JArray(categories),
		};

		private static TestHost Start()
		{
			var test = new TestHost();
			test.StartCalendarServer(new JObject
			{
				["accessToken"] = "stored-token",
				["office365"] = new JArray(
					Event("1", "Standup", "2026-12-14T09:00:00", "2026-12-14T09:15:00", false, "Room 4", "Team", "Daily"),
					Event("2", "Night deploy", "2026-12-14T23:00:00", "2026-12-15T01:00:00"),
					Event("3", "Release", "2026-12-15T00:00:00", "2026-12-16T00:00:00", true)),
			});
			return test;
		}

		/// <summary>
		/// The token is put into the timeline's properties with an expiry far in the future and an
		/// empty token cache.
		/// </summary>
		private static Timeline TimelineWithToken(TestHost test, string token) => test.Timeline(TimelineType, new JObject
		{
			["AccessToken"] = token,
			["ValidUntilUtc"] = "2099-01-01T00:00:00Z",
			["SerializedTokenCache"] = new JArray(),
		});

		[Fact]
		public void DayEventsBecomeActivitiesClippedToTheDayWithTheStoredToken()
		{
			using var test = Start();
			var timeline = TimelineWithToken(test, "stored-token");

			var (result, error) = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 14))[timeline];

			Assert.Null(error);
			// The expected name joins subject, location in brackets and the categories separated
			// by "; " in quotes; Night deploy, 23:00 to 01:00, ends at midnight of the 14th, and
			// the all-day Release on the 15th is left out.
			Assert.Equal(new[]
			{
				("Standup (Room 4), Categories: \"Team; Daily\"", new DateTime(2026, 12, 14, 9, 0, 0), new DateTime(2026, 12, 14, 9, 15, 0)),
				("Night deploy", new DateTime(2026, 12, 14, 23, 0, 0), new DateTime(2026, 12, 15)),
			}, result!.Activities.Select(x => (x.DisplayName, x.StartTime, x.EndTime)));
			// Every activity on the day is expected to share one group, named ExchangeCalendar.
			Assert.Single(result.Activities.Select(x => x.Group).Distinct());
			Assert.Equal("ExchangeCalendar", result.Activities[0].Group.DisplayName);
		}

		[Fact]
		public void AllDayEventOnlyOnItsOwnDay()
		{
			using var test = Start();
			var timeline = TimelineWithToken(test, "stored-token");

			var day = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 15))[timeline].Result!.Activities;
			var nextDay = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 16))[timeline].Result!.Activities;

			var release = Assert.Single(day, x => x.DisplayName == "Release");
			// An all-day event is expected as an inactive activity covering exactly its own day.
			Assert.False(release.IsActive);
			Assert.Equal((new DateTime(2026, 12, 15), new DateTime(2026, 12, 16)), (release.StartTime, release.EndTime));
			Assert.Empty(nextDay);
		}

		[Fact]
		public void FetcherReturnsNewerDayFirst()
		{
			using var test = Start();

			var activities = test.Host.Search(TimelineWithToken(test, "stored-token"), new DateTime(2026, 12, 14), new DateTime(2026, 12, 15)).ToArray();

			// Over the 14th and 15th the 15th's activities come first; Night deploy appears twice
			// because it is cut into one part per day.
			Assert.Equal(new[] { "Release", "Night deploy", "Night deploy", "Standup (Room 4), Categories: \"Team; Daily\"" }, activities.Select(x => x.DisplayName));
		}

		[Fact]
		public void RefusedRequestReachesTheCallbackAsThatTimelinesError()
		{
			using var test = Start();
			var timeline = TimelineWithToken(test, "expired-token");

			var (result, error) = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 14))[timeline];

			Assert.Null(result);
			// The refusal is expected as this timeline's error, with Unauthorized in the inner
			// exception's message and no result.
			Assert.Contains("Unauthorized", error!.InnerException!.Message);
		}

		[Fact]
		public void TimelineWithoutTokenFailsWithTheImportersMessage()
		{
			using var test = Start();
			// Empty properties leave the timeline without any AccessToken.
			var timeline = test.Timeline(TimelineType, new JObject());

			var (_, error) = test.Host.LoadDay(new[] { timeline }, new DateTime(2026, 12, 14))[timeline];

			Assert.Equal("AccessToken has unexpected value", error!.Message);
		}
	}
}
