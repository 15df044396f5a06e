// Stand-in for the host's common services: clock, translation, commands, password store and timeline saving.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
	public static class Clock
	{
		public static DateTime Now() => DateTime.Now;
	}

	public interface ITranslator
	{
		string GetTranslation(string key);
	}

	/// <summary>
	/// The host's translation tables are not here: a key translates to itself.
	/// </summary>
	public class Translator : ITranslator
	{
		public string GetTranslation(string key) => key;
	}

	public interface ITimelineFactory
	{
		Timeline Create(string timelineTypeName, string sourceTypeName);
	}
}

namespace Finkit.ManicTime.Common.Localization
{
	public class Translation
	{
		public static readonly Translation Current = new();

		public string this[string key] => key;
	}

	public static class TranslationKeys
	{
		public const string MonitoredPageName = nameof(MonitoredPageName);
		public const string CalendarImportStandard = nameof(CalendarImportStandard);
	}
}

namespace Finkit.ManicTime.Common.Core
{
	public class DelegateCommand
	{
		private readonly Action _execute;

		public DelegateCommand(Action execute)
		{
			_execute = execute;
		}

		public bool CanExecute { get; set; } = true;

		public void Execute()
		{
			if (CanExecute)
				_execute();
		}
	}
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
	/// <summary>
	/// The host's store of encrypted passwords and tokens.
	/// </summary>
	public interface IPE
	{
		string DecryptPassword(string encrypted);
	}
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
	public class SavedTimeline
	{
		public SavedTimeline(object timestamp)
		{
			Timestamp = timestamp;
		}

		public object Timestamp { get; }
	}

	/// <summary>
	/// Saves a timeline's changed properties; each save gives it a new timestamp.
	/// </summary>
	public class TimelinesMessageClient
	{
		public ConcurrentDictionary<Timeline, long> Saved { get; } = new();

		public Task<SavedTimeline> SaveTimeline(Timeline timeline)
		{
			var timestamp = Saved.AddOrUpdate(timeline, 1, (_, previous) => previous + 1);
			return Task.FromResult(new SavedTimeline(timestamp));
		}
	}
}
