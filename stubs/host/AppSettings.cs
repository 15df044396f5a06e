// Stand-in for the host's global settings; the values come from the example.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Finkit.ManicTime.Shared.AppSettings
{
	public interface IGlobalAppSettingsSnapshot
	{
		T Get<T>(string key);
	}

	public static class GlobalAppSettingsSnapshotExtensions
	{
		public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
		{
			return snapshot.Get<string>("DataDir");
		}
	}

	/// <summary>
	/// Settings as text by key; each change hands a new snapshot to the subscribers.
	/// </summary>
	public class GlobalAppSettings
	{
		private readonly object _syncRoot = new object();
		private Dictionary<string, string> _values;
		private event Action<IGlobalAppSettingsSnapshot>? Changed;

		public GlobalAppSettings(IDictionary<string, string> values)
		{
			_values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
		}

		public Time.DayStartShift DayStartShift => DayStartShifting.DayStartShiftExtensions.GetDayStartShift(GetSnapshot());

		public IGlobalAppSettingsSnapshot GetSnapshot()
		{
			lock (_syncRoot)
				return new Snapshot(new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase));
		}

		public void Set(string key, string value)
		{
			lock (_syncRoot)
				_values[key] = value;
			Changed?.Invoke(GetSnapshot());
		}

		/// <summary>
		/// Calls back on each change; a callback's exception is logged, not thrown to the one who changed the setting.
		/// </summary>
		public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
		{
			Action<IGlobalAppSettingsSnapshot> handler = snapshot =>
			{
				try
				{
					onChanged(snapshot);
				}
				catch (Exception ex)
				{
					Logging.ApplicationLog.WriteError(ex);
				}
			};
			Changed += handler;
			return new Subscription(() => Changed -= handler);
		}

		private class Snapshot : IGlobalAppSettingsSnapshot
		{
			private readonly Dictionary<string, string> _values;

			public Snapshot(Dictionary<string, string> values)
			{
				_values = values;
			}

			public T Get<T>(string key)
			{
				if (!_values.TryGetValue(key, out var text))
					return default!;
				var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
		}

		private class Subscription : IDisposable
		{
			private Action? _unsubscribe;

			public Subscription(Action unsubscribe)
			{
				_unsubscribe = unsubscribe;
			}

			public void Dispose()
			{
				_unsubscribe?.Invoke();
				_unsubscribe = null;
			}
		}
	}
}
