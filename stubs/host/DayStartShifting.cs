// Stand-in for the host's day-start shift: a day may start some hours after midnight.
using System;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

namespace Finkit.ManicTime.Shared.Time
{
	/// <summary>
	/// How long after midnight a day starts.
	/// </summary>
	public readonly struct DayStartShift
	{
		public static readonly DayStartShift Empty = new(TimeSpan.Zero);

		public DayStartShift(TimeSpan shift)
		{
			Shift = shift;
		}

		public TimeSpan Shift { get; }

		public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;

		public static implicit operator DayStartShift(TimeSpan shift) => new(shift);
	}
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
	/// <summary>
	/// Days are numbered from 0001-01-01; a shifted day starts at its date plus the shift.
	/// </summary>
	public static class DateTimeHelper
	{
		/// <summary>
		/// The number of the calendar day a time falls on.
		/// </summary>
		public static int FromUnshiftedDateTime(DateTime time) => (int)(time.Date.Ticks / TimeSpan.TicksPerDay);

		/// <summary>
		/// The start of day number date.
		/// </summary>
		public static DateTime ToDateTime(int date) => new(date * TimeSpan.TicksPerDay);
	}

	public static class WindowsDayStartShiftHelper
	{
		public static DateTime AsStartDateTime(int date, TimeSpan dayStartShift) => date.AsStartDateTime(dayStartShift);
	}

	public static class DayStartShiftExtensions
	{
		public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot)
		{
			var text = snapshot.Get<string>("DayStartShift");
			return string.IsNullOrEmpty(text) ? DayStartShift.Empty : TimeSpan.Parse(text);
		}

		/// <summary>
		/// The time moved back by the shift, so a shifted day's start becomes its midnight.
		/// </summary>
		public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

		/// <summary>
		/// The number of the shifted day a time falls on.
		/// </summary>
		public static int AsStartDate(this DateTime time, TimeSpan dayStartShift) => DateTimeHelper.FromUnshiftedDateTime(time - dayStartShift);

		/// <summary>
		/// The time day number date starts at.
		/// </summary>
		public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) => DateTimeHelper.ToDateTime(date) + dayStartShift;
	}
}
