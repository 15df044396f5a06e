using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;
using Plugins.CustomTitle;

namespace JumpList
{
	/// <summary>
	/// Finds a document's full path in the user's automatic jump lists, which record the files
	/// that programs opened.
	/// </summary>
	public class JumpListRecentFileRetriever
	{
		private const string JumpListFilePattern = "*.automaticDestinations-ms";

		private readonly object _syncRoot = new object();

		// Parsed jump lists by file path; a file is read again only when its write time changes.
		private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _jumpLists = new(StringComparer.OrdinalIgnoreCase);

		private volatile bool _isEnabled;

		public bool IsEnabled => _isEnabled;

		public void SetIsEnabled(bool isEnabled)
		{
			_isEnabled = isEnabled;
		}

		/// <summary>
		/// Returns the newest jump-list entry whose file name is the document group name, and
		/// whether the answer may be cached: an answer given while the jump lists could not be
		/// read may not.
		/// </summary>
		public (string? RecentFileFullPath, bool CanCache) GetRecentFilePathDocument(string documentGroupName, int processId)
		{
			lock (_syncRoot)
			{
				try
				{
					var entry = LoadJumpLists()
						.SelectMany(x => x.AutomaticDestination.DestListEntries)
						.Where(x => string.Equals(Path.GetFileName(x.Path), documentGroupName, StringComparison.OrdinalIgnoreCase))
						.OrderByDescending(x => x.LastModified)
						.FirstOrDefault();
					return (entry?.Path, true);
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
					return (null, false);
				}
			}
		}

		private IEnumerable<AutomaticDestinationWithTimestamp> LoadJumpLists()
		{
			var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");
			var files = Directory.Exists(directory) ? Directory.GetFiles(directory, JumpListFilePattern) : Array.Empty<string>();
			foreach (var removed in _jumpLists.Keys.Except(files).ToArray())
				_jumpLists.Remove(removed);
			foreach (var file in files)
			{
				var timestamp = File.GetLastWriteTimeUtc(file);
				if (!_jumpLists.TryGetValue(file, out var jumpList) || jumpList.Timestamp != timestamp)
					_jumpLists[file] = new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), timestamp);
			}
			return _jumpLists.Values;
		}
	}
}
