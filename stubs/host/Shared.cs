// Stand-in for the host's shared helpers: read-only dictionary, string helpers and the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared
{
	public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> where TKey : notnull
	{
		public static new readonly ReadOnlyDictionary<TKey, TValue> Empty = new(new Dictionary<TKey, TValue>());

		public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{
		}
	}
}

namespace Finkit.ManicTime.Shared.Helpers
{
	public static class CollectionHelper
	{
		public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(
			this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector) where TKey : notnull
		{
			return new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));
		}
	}

	public static class StringHelper
	{
		public static bool IsAnyOfIgnoringCase(this string text, params string[] values)
		{
			return values.Any(x => string.Equals(text, x, StringComparison.OrdinalIgnoreCase));
		}
	}
}

namespace Finkit.ManicTime.Shared.Logging
{
	/// <summary>
	/// The host's log; here it writes to standard error.
	/// </summary>
	public static class ApplicationLog
	{
		public static void WriteInfo(string message, params object[] args)
		{
			Console.Error.WriteLine("INFO " + (args.Length == 0 ? message : string.Format(message, args)));
		}

		public static void WriteError(string message, params object[] args)
		{
			Console.Error.WriteLine("ERROR " + (args.Length == 0 ? message : string.Format(message, args)));
		}

		public static void WriteError(Exception exception)
		{
			Console.Error.WriteLine("ERROR " + exception);
		}
	}
}

namespace Finkit.ManicTime.Shared.Helpers
{
	public static class IOHelper
	{
		private const int Attempts = 3;

		/// <summary>
		/// Runs a file action, trying again a few times when the file is busy.
		/// </summary>
		public static void PerformIOActionWithRetry(Action action)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					action();
					return;
				}
				catch (System.IO.IOException) when (attempt < Attempts)
				{
					System.Threading.Thread.Sleep(100 * attempt);
				}
			}
		}
	}
}

namespace Finkit.ManicTime.Shared.Helpers
{
	public static class ColorHelper
	{
		/// <summary>
		/// Packs a colour as 0xRRGGBB.
		/// </summary>
		public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;
	}

	public static class EnumerableHelper
	{
		public static void Each<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}
	}

	public static class RandomColorGenerator
	{
		/// <summary>
		/// A colour picked by the text's hash: the same text always gives the same colour.
		/// </summary>
		public static int GetRandomColor(string text)
		{
			var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text ?? ""));
			return ColorHelper.RgbValuesToColor(hash[0], hash[1], hash[2]);
		}
	}

	public static class ThreadHelper
	{
		public static void QueueUserWorkItem(Action action) => System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
	}

	public static class DateTimeFormatHelper
	{
		public static string FormatIso8601(this DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace Finkit.ManicTime.Shared.Json
{
	public static class JsonSettings
	{
		public static readonly Newtonsoft.Json.JsonSerializerSettings Default = new()
		{
			DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTime,
			DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.RoundtripKind,
		};
	}
}

namespace ManicTime.Api.Helpers
{
	public static class ColorTextHelper
	{
		/// <summary>
		/// A "#rrggbb" colour packed as 0xRRGGBB.
		/// </summary>
		public static int ToRgb(this string color) => int.Parse(color.TrimStart('#'), System.Globalization.NumberStyles.HexNumber);

		/// <summary>
		/// A "#rrggbb" colour packed as 0xAARRGGBB, opaque.
		/// </summary>
		public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
	}
}
