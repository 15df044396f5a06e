/*
 * Tests OutlookGroups, which picks a group by category and maps Outlook colour numbers, directly,
 * and then loads a day of Outlook timelines through the host. Groups fills an OutlookGroups list
 * with one Group per category name.
 */
using System;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	public class OutlookCalendarTests
	{
		private static OutlookGroups Groups(params string[] categories)
		{
			var groups = new OutlookGroups();
			groups.AddRange(categories.Select(x => new Group { DisplayName = x }));
			return groups;
		}

		[Fact]
		public void GroupIsPickedByFirstCategoryElseTheDefault()
		{
			var groups = Groups("Work", "Travel");
			var calendar = new Group { DisplayName = "Calendar" };
			groups.SetDefaultGroup(calendar);

			// Only the first category counts, with its spaces trimmed: " Travel " gives Travel
			// although Work is also listed, an unknown first category falls back to the default
			// even with Work after it, and an empty string gives the default.
			Assert.Equal("Travel", groups.GetGroup(" Travel ; Work").DisplayName);
			Assert.Same(calendar, groups.GetGroup("Unknown; Work"));
			Assert.Same(calendar, groups.GetGroup(""));
		}

		[Fact]
		public void GroupWithoutDefaultThrows()
		{
			// With no default set, a plain Exception is expected even for a known category.
			Assert.Throws<Exception>(() => Groups("Work").GetGroup("Work"));
		}

		[Fact]
		public void SettingDefaultAgainKeepsOneDefault()
		{
			var groups = Groups("Work");
			groups.SetDefaultGroup(new Group { DisplayName = "First" });
			var second = new Group { DisplayName = "Second" };

			groups.SetDefaultGroup(second);

			// The second default replaces the first, so the list keeps two groups with the default
			// after the categories, and a null category gives that default.
			Assert.Equal(new[] { "Work", "Second" }, groups.Select(x => x.DisplayName));
			Assert.Same(second, groups.GetGroup(null));
		}

		[Fact]
		public void OutOfRangeCategoryColourThrows()
		{
			Assert.Equal(0xF76B1F, OutlookGroups.MapOutlookColorToColor(0));
			// Colour 0 maps to 0xF76B1F, while 26 is expected to throw
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
		}

		[Fact]
		public void DayLoadReportsTheFailureForEachTimelineThroughTheCallback()
		{
			using var test = new TestHost();
			var properties = new JObject { ["OutlookCalendars"] = new JArray(new JObject { ["Name"] = "Calendar", ["Color"] = 1 }), ["UseCategories"] = true };
			var timelines = new[] { test.Timeline("ManicTime/OutlookCalendar", properties), test.Timeline("ManicTime/OutlookCalendar", properties) };

			var answers = test.Host.LoadDay(timelines, new DateTime(2026, 12, 14));

			// Both timelines, though given the same properties, are each expected to get their own
			// error and no result.
			Assert.All(timelines, x => Assert.NotNull(answers[x].Error));
			Assert.All(timelines, x => Assert.Null(answers[x].Result));
		}
	}
}
